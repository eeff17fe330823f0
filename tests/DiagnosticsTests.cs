/*
 * Tests the Evnedex logging, exception handling, value-string and factory code against a static
 * Log, reading what it writes from a StringWriter that each test adds to Log.Writers. The
 * constructor calls Log.Initialize before adding that writer, and Dispose calls Log.Initialize
 * again, so each test starts and ends with the Log as Initialize leaves it. Tests that change
 * other process-wide state undo it before they assert: they remove Trace listeners, unregister
 * exception handlers and set the factory back to null.
 */
using System;
using System.Diagnostics;
using System.IO;
using Evnedex.ComponentModel.Specialized;
using Evnedex.Diagnostics;
using Evnedex.Runtime;
using Xunit;

// Log, Exceptions and the PDF options are static, so no two tests run at once.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Evnedex.Tests
{
    public class DiagnosticsTests : IDisposable
    {
        /// <summary>
        /// xUnit makes a new class instance for each test, so this writer holds only what the
        /// current test logged.
        /// </summary>
        private readonly StringWriter Output = new StringWriter();

        public DiagnosticsTests()
        {
            // Called here and in Dispose, so a Level or Category set by one test is dropped before
            // the next one starts.
            Log.Initialize();
            Log.Writers.Add(Output);
        }

        public void Dispose()
        {
            Log.Initialize();
        }

        private class Node
        {
            public string Name { get; set; }
            public Node Child { get; set; }
            public string[] Tags { get; set; }
        }

        /// <summary>
        /// Throws for real so the exception has a stack trace, and nests an inner one so tests can
        /// tell outer ("buiten") from inner ("binnen") in the output.
        /// </summary>
        private static Exception Thrown()
        {
            try
            {
                throw new InvalidOperationException("buiten", new ArgumentException("binnen"));
            }
            catch (Exception x)
            {
                return x;
            }
        }

        [Fact]
        public void MessagePassesAtOrBelowLevelAndInCategory()
        {
            // Written before any Level is set, so it tests the level that Log.Initialize leaves.
            Log.AppendLine("support", LogCategory.General, LogLevel.Support);
            // With the level at Warning, Fatal and Warning are expected to pass and Info to be
            // dropped.
            Log.Level = LogLevel.Warning;
            Log.AppendLine("fatal", LogCategory.Test, LogLevel.Fatal);
            Log.AppendLine("warning", LogCategory.Test, LogLevel.Warning);
            Log.AppendLine("info", LogCategory.Test, LogLevel.Info);
            // Once a Category is set, a message from another category is expected to be dropped
            // even at LogLevel.Always.
            Log.Category = LogCategory.Test;
            Log.AppendLine("general", LogCategory.General, LogLevel.Always);
            Log.AppendLine("test", LogCategory.Test, LogLevel.Always);

            string text = Output.ToString();
            Assert.Contains("support", text);
            Assert.Contains("fatal", text);
            Assert.Contains("warning", text);
            Assert.DoesNotContain("info", text);
            Assert.DoesNotContain("general", text);
            Assert.Contains("test", text);

            // Disabled is expected to drop even Always messages.
            Log.Level = LogLevel.Disabled;
            Log.AppendLine("uitgeschakeld", LogCategory.Test, LogLevel.Always);
            Assert.DoesNotContain("uitgeschakeld", Output.ToString());
        }

        [Fact]
        public void UnflushedTextGoesOutWithTheNextFlushedAppend()
        {
            // Passing false for the last argument holds the text back. The test expects nothing on
            // the writer until the next flushed append, which then writes the held text ahead of
            // its own.
            Log.Append("eerste ", LogCategory.Test, LogLevel.Info, false);
            Assert.Equal("", Output.ToString());
            Log.AppendLine("tweede");
            string text = Output.ToString();
            Assert.True(text.IndexOf("eerste") >= 0 && text.IndexOf("eerste") < text.IndexOf("tweede"));
        }

        [Fact]
        public void ExceptionIsWrittenInnerFirst()
        {
            // Expected order: the heading first, then the inner exception's Error line, then the
            // outer one's.
            Log.Append(Thrown(), "Kop");
            string text = Output.ToString();
            Assert.True(text.IndexOf("Kop") >= 0 && text.IndexOf("Kop") < text.IndexOf("Error\t\t: binnen"));
            Assert.True(text.IndexOf("Error\t\t: binnen") < text.IndexOf("Error\t\t: buiten"));
        }

        [Fact]
        public void MessageIsWrittenWithItsProperties()
        {
            Log.Append(new Message { Type = MessageType.Warning, Text = "let op" }, LogCategory.Test, LogLevel.Info);
            string text = Output.ToString();
            Assert.Contains("Type: Warning", text);
            Assert.Contains("Text: let op", text);
        }

        [Fact]
        public void LogObjectWalksPropertiesAndArraysToDepthFive()
        {
            // The chain runs n1 (root) to n7. Counting n1 as the first level, a walk five levels
            // deep reaches n5 and stops before n6. The Tags array on n1 is walked one level down.
            var root = new Node { Name = "n1", Tags = new[] { "rood", "groen" } };
            var node = root;
            for (int i = 2; i <= 7; i++)
                node = node.Child = new Node { Name = "n" + i };

            Log.LogObject(root, LogCategory.Test, LogLevel.Info);
            string text = Output.ToString();
            Assert.Contains("rood", text);
            Assert.Contains("groen", text);
            Assert.Contains("n5", text);
            Assert.DoesNotContain("n6", text);
        }

        [Fact]
        public void ListenersForwardAtInfoAndError()
        {
            // With Log.Level at Warning, text from the info listener is expected to be dropped and
            // text from the debug listener to be written.
            var info = new EvnedexInfoListener();
            var debug = new EvnedexDebugListener();
            Log.Level = LogLevel.Warning;
            Trace.Listeners.Add(info);
            Trace.WriteLine("via info");
            // Trace.Listeners is shared by the whole process, so each listener is removed right
            // after its one write.
            Trace.Listeners.Remove(info);
            Trace.Listeners.Add(debug);
            Trace.WriteLine("via debug");
            Trace.Listeners.Remove(debug);

            Assert.DoesNotContain("via info", Output.ToString());
            Assert.Contains("via debug", Output.ToString());
        }

        private class Recorder : ExceptionHandler
        {
            /// <summary>
            /// Holds the last exception this handler was given.
            /// </summary>
            public Exception Seen;

            public override void DoHandle(Exception x)
            {
                Seen = x;
            }
        }

        [Fact]
        public void HandleRunsEveryHandlerOrTheDefault()
        {
            Exception x = Thrown();
            // With no handler registered, Handle is expected to write the exception to the Log.
            Exceptions.Handle(x);
            Assert.Contains("Error\t\t: buiten", Output.ToString());

            var first = new Recorder();
            var second = new Recorder();
            Exceptions.Register(first);
            Exceptions.Register(second);
            Exceptions.Handle(x);
            // Unregistered before the asserts, so a failed assert cannot leave these handlers
            // registered for later tests.
            Exceptions.Unregister(first);
            Exceptions.Unregister(second);
            Assert.Same(x, first.Seen);
            Assert.Same(x, second.Seen);
        }

        private class Hooked : DefaultExceptionHandler
        {
            public void Unhandled(object exception)
            {
                // Calls the protected OnUnhandledException directly with IsTerminating false, so
                // the test does not need a real unhandled exception.
                OnUnhandledException(this, new UnhandledExceptionEventArgs(exception, false));
            }
        }

        [Fact]
        public void DefaultHandlerLogsAndRaisesHandle()
        {
            Exception x = Thrown();
            Exception seen = null;
            var handler = new Hooked();
            handler.Handle += (sender, e) => seen = e.Exception;

            handler.Unhandled(x);
            Assert.Same(x, seen);
            Assert.Contains("Error\t\t: buiten", Output.ToString());
        }

        [Fact]
        public void BuildValueStringWalksAGraph()
        {
            // Expected format: the type name with its generic arity ("List`1"), elements as
            // "[index]: Type", and three more spaces of indent for each level. A null property is
            // shown as "NULL".
            var list = new System.Collections.Generic.List<Node> { new Node { Name = "a", Child = new Node { Name = "b" } } };
            string text = list.BuildValueString();
            Assert.StartsWith("List`1", text);
            Assert.Contains("[0]: Node", text);
            Assert.Contains("   Name: a", text);
            Assert.Contains("      Name: b", text);
            Assert.Contains("Tags: NULL", text);

            // A node that is its own child makes a cycle; the test only needs the call to return
            // with the Child line in it.
            var self = new Node { Name = "zelf" };
            self.Child = self;
            Assert.Contains("Child: Node", self.BuildValueString());
        }

        private class OtherFactory : ExtendedValueFactory
        {
        }

        [Fact]
        public void FactoryDefaultsKeepsAndResets()
        {
            // The first read makes a default factory, and later reads return that same instance.
            ExtendedValueFactory first = Factories.ExtendedValueFactory;
            Assert.IsType<DefaultExtendedValueFactory>(first);
            Assert.Same(first, Factories.ExtendedValueFactory);

            var other = new OtherFactory();
            Factories.ExtendedValueFactory = other;
            Assert.Same(other, Factories.ExtendedValueFactory);

            // Setting null brings back a default factory, which also undoes this test's change for
            // later tests.
            Factories.ExtendedValueFactory = null;
            Assert.IsType<DefaultExtendedValueFactory>(Factories.ExtendedValueFactory);
        }

        [Fact]
        public void DebugWritersDiscardWhatTheyAreGiven()
        {
            // Write and WriteLine are called to check they do not throw. Each writer then goes
            // ahead of Output, to check that it does not stop the message reaching Output.
            foreach (TextWriter writer in new TextWriter[] { new Diagnostics.Forms.DebugWriter(), new Diagnostics.Web.DebugWriter() })
            {
                writer.Write("weg");
                writer.WriteLine("weg");
                Log.Writers.Insert(0, writer);
            }
            Log.AppendLine("door");
            Assert.Contains("door", Output.ToString());
        }
    }
}
