/*
 * Checks that loading the default page fills its text box with a report holding a version line, a
 * whole-year age and a success message.
 */
using System;
using System.Web.UI.WebControls;
using Xunit;

namespace Evnedex.Tests
{
    public class WebsiteTests
    {
        /// <summary>Gives the page the text box that ASP.NET builds from Default.aspx.</summary>
        private class Page : nsVTLBWebsite.Default
        {
            public string Report()
            {
                // Page_Load writes its report into tbText, so a box must exist before the call.
                tbText = new TextBox();
                Page_Load(this, EventArgs.Empty);
                return tbText.Text;
            }
        }

        [Fact]
        public void PageLoadShowsTheCalculatedReport()
        {
            var today = DateTime.Today;
            // One year comes off while today is still before this year's anniversary, giving
            // completed years only.
            int age = today.Year - 1984 - (today < new DateTime(today.Year, 3, 15) ? 1 : 0);
            string text = new Page().Report();
            Assert.Contains("Versie 0.1.0 20260101", text);
            Assert.Contains($"Leeftijd={age}\r\n", text);
            Assert.Contains("Berekening gelukt", text);
        }
    }
}
