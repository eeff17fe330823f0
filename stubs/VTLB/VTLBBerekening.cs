/*
 * Stand-in for the VTLB calculation component that nsVTLBWebsite calls. It holds just the types,
 * fields and methods that Default.aspx.cs uses. It does not compute a VTLB: it checks the dates it
 * is given, computes the debtor's age and the number of children living in, and reports from its
 * input. Its version numbers and its table of parameter values are the stand-in's own, not real
 * parameter values.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

namespace VTLB
{
    public enum TJaNee { jnNee, jnJa }

    public enum TSoortOnderwijs { TSoortOnderwijs_Geen, TSoortOnderwijs_VVE }

    public struct TVersieRecord
    {
        public int berPlugInVersieMajor;
        public int berPlugInVersieMinor;
        public int berPlugInVersieRelease;
        public int berPlugInIngangsDatum;
    }

    public struct TInkomen1Auto
    {
        public int Netto;
        public double Vakantiegeld;
        public int Auto;
    }

    public struct TInvoerRecord
    {
        public int berBerekeningsversie;
        public int berDatumBerekening;
        public int schGeboortedatum;
        public int schInkWerk;
        public TInkomen1Auto schInkWerkEx;
        public double schInkAOW;
        public double schInkANW;
        public int kndInwonendAantal;
        public double parUitgCorrectieBeschermBudget;
        public double schUitgCorrectieBeschermBudget;
    }

    public struct TKindRecord
    {
        public int GeboorteDatum;
        public TSoortOnderwijs SoortOnderwijs;
    }

    public struct TUitvoerRecord
    {
        public int berFoutCode;
        public int schLeeftijd;
        public int kndAantalInwonend;
        public string bvvSchPortaalMeldingen;
    }

    public class TVTLBExtra
    {
        public string xslNaam;
        public string xmlNaam;
        public TJaNee xmlTonen;
        public int berGeldigVan;
        public int berGeldigTem;
        public string schNaam;
        public string schInsolventieNr;
        public int schDatumToepWsnp;
        public int schStartdatumLptWsnp;
        public string schToelichting;
        public string srcVersie;
        public string srcRelease;
    }

    public class VTLBBerekening
    {
        /// <summary>Stand-in values, numbered as the page asks for them.</summary>
        private static readonly Dictionary<int, double> Parameters = new Dictionary<int, double>
        {
            { 69, 25.0 },
            { 114, 100.0 },
        };

        private readonly List<TKindRecord> Kinderen = new List<TKindRecord>();

        public void GeefVersieInformatie(ref TVersieRecord ver)
        {
            ver.berPlugInVersieMajor = 0;
            ver.berPlugInVersieMinor = 1;
            ver.berPlugInVersieRelease = 0;
            ver.berPlugInIngangsDatum = 20260101;
        }

        public void InitialiseerInvoer(ref TInvoerRecord inv)
        {
            inv = new TInvoerRecord();
        }

        /// <summary>Returns 0, or 1 for an unknown number, which leaves the value as it was.</summary>
        public int GeefParameterWaarde(int versie, int nummer, ref double waarde)
        {
            double gevonden;
            if (!Parameters.TryGetValue(nummer, out gevonden))
                return 1;
            waarde = gevonden;
            return 0;
        }

        public void KindClear()
        {
            Kinderen.Clear();
        }

        public void KindAdd(TKindRecord kind)
        {
            Kinderen.Add(kind);
        }

        /// <summary>Fills uit and returns its berFoutCode: 0, or 1 when a date is not a valid yyyymmdd date.</summary>
        public int ToonVTLBBerekening(TInvoerRecord inv, ref TUitvoerRecord uit, TVTLBExtra ext)
        {
            uit = new TUitvoerRecord();
            List<string> meldingen = new List<string>();
            DateTime datum = inv.berDatumBerekening == 0 ? DateTime.Today : Datum(inv.berDatumBerekening, "berDatumBerekening", meldingen);
            DateTime geboren = Datum(inv.schGeboortedatum, "schGeboortedatum", meldingen);
            foreach (TKindRecord kind in Kinderen)
                Datum(kind.GeboorteDatum, "GeboorteDatum kind", meldingen);
            if (ext.schDatumToepWsnp != 0)
                Datum(ext.schDatumToepWsnp, "schDatumToepWsnp", meldingen);
            if (ext.schStartdatumLptWsnp != 0)
                Datum(ext.schStartdatumLptWsnp, "schStartdatumLptWsnp", meldingen);
            if (meldingen.Count > 0)
                uit.berFoutCode = 1;

            uit.schLeeftijd = datum.Year - geboren.Year - (datum < geboren.AddYears(datum.Year - geboren.Year) ? 1 : 0);
            uit.kndAantalInwonend = inv.kndInwonendAantal;
            if (inv.kndInwonendAantal != Kinderen.Count)
                meldingen.Add($"kndInwonendAantal {inv.kndInwonendAantal} wijkt af van {Kinderen.Count} opgegeven kinderen");
            uit.bvvSchPortaalMeldingen = string.Join("; ", meldingen);
            return uit.berFoutCode;
        }

        private static DateTime Datum(int yyyymmdd, string naam, List<string> meldingen)
        {
            DateTime datum;
            if (!DateTime.TryParseExact(yyyymmdd.ToString(), "yyyyMMdd", CultureInfo.InvariantCulture, DateTimeStyles.None, out datum))
                meldingen.Add($"{naam} {yyyymmdd} is geen geldige datum");
            return datum;
        }
    }
}
