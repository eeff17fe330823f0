/*
 * On page load, this runs one sample calculation through a VTLBBerekening instance and shows a
 * text report of it in tbText. It reads version information, initialises an input record and reads
 * two parameter values. It then fills the input with fixed sample data, adds one child, sets the
 * extra output options and calls ToonVTLBBerekening. Results or an error are appended to one
 * growing string, which is written to the text box at the end.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using VTLB;

namespace nsVTLBWebsite
{
    public class Default : System.Web.UI.Page
    {
        protected System.Web.UI.HtmlControls.HtmlForm form1;
        protected System.Web.UI.WebControls.TextBox tbText;

        protected void Page_Load(object sender, EventArgs e)
        {
            string sTxt = "nsVTLBWebsite";
            VTLBBerekening ber = new VTLBBerekening();
            try
            {
                //Versie info
                TVersieRecord ver = new TVersieRecord();
                // The version fields are read only after this call fills ver through its ref
                // parameter, so they must stay below it.
                ber.GeefVersieInformatie(ref ver);
                sTxt += $"\r\n  Versie {ver.berPlugInVersieMajor}.{ver.berPlugInVersieMinor}.{ver.berPlugInVersieRelease} {ver.berPlugInIngangsDatum}";

                //Overige data
                TInvoerRecord inv = new TInvoerRecord();
                // Sample values are assigned after this call, so they replace whatever it put in
                // those fields.
                ber.InitialiseerInvoer(ref inv);

                //Latere versie, gebruik GeefParameterWaarde
                double dVal = 0.0;
                // dVal is reused, and the second call overwrites it, so each value is appended to
                // the report right after its own call.
                ber.GeefParameterWaarde(0, 114, ref dVal);
                sTxt += $"\r\n  >>ber.get_GeefParameterWaarde(0,114)={dVal}\r\n";
                ber.GeefParameterWaarde(0, 69, ref dVal);
                sTxt += $"\r\n  >>ber.get_GeefParameterWaarde(0,69)={dVal}\r\n";

                //Vul invoer
                inv.berBerekeningsversie = 0;
                inv.berDatumBerekening = 0;

                // Dates here are eight-digit integers in year, month, day order, such as 19840315.
                inv.schGeboortedatum = 19840315;

                inv.schInkWerk = 1500;
                inv.schInkWerkEx = new TInkomen1Auto { Netto = 1200, Vakantiegeld = 54.54, Auto = 218 };
                inv.schInkAOW = 310.00;
                inv.schInkANW = 320.00;

                // The child list is cleared before the single KindAdd, and kndInwonendAantal is
                // set to 1 to match that one child.
                ber.KindClear();
                TKindRecord krd = new TKindRecord();
                krd.GeboorteDatum = 20051112;
                krd.SoortOnderwijs = TSoortOnderwijs.TSoortOnderwijs_VVE;
                ber.KindAdd(krd);
                inv.kndInwonendAantal = 1;
                //Correctie bb
                inv.parUitgCorrectieBeschermBudget = 13.24;
                inv.schUitgCorrectieBeschermBudget = 8.67;

                //TestVNG
                TVTLBExtra ext = new TVTLBExtra();
                ext.xslNaam = "VTLBCalculator 4.7.xsl";
                ext.xmlNaam = @"C:\Temp\VTLBBerekeningC.xml";
                ext.xmlTonen = TJaNee.jnJa;

                // Zero is used for both validity bounds.
                int iDatum = 0;
                ext.berGeldigVan = iDatum;
                ext.berGeldigTem = iDatum;
                ext.schNaam = "ASPX Berekening";
                ext.schInsolventieNr = "123456789012";
                ext.schDatumToepWsnp = 20221216;
                ext.schStartdatumLptWsnp = 20211201;
                ext.schToelichting = @"*** Toelichting op overige correcties van schuldenaar op berekening ***"; 
                ext.srcVersie = "2021.03";
                ext.srcRelease = "1";

                TUitvoerRecord uit = new TUitvoerRecord();
                // uit is filled through ref, and the returned code is reported separately from
                // uit.berFoutCode.
                int iResult = ber.ToonVTLBBerekening(inv, ref uit, ext);
                sTxt += $"Result={iResult}\r\n";
                sTxt += $"{ext.xmlNaam}\r\n";

                sTxt += $"{uit.kndAantalInwonend}\r\n";

                sTxt += $"Leeftijd={uit.schLeeftijd}\r\n";

                sTxt += "\r\n";
                sTxt += $"{uit.bvvSchPortaalMeldingen}\r\n";
                // Only berFoutCode decides between the success text and the error text.
                if (uit.berFoutCode == 0)
                {
                    sTxt += "  >> Berekening gelukt\r\n";
                    sTxt += "     BVV Meldingen: \r\n";
                    sTxt += $"         \"{uit.bvvSchPortaalMeldingen}\" \r\n";
                }
                else
                {
                    sTxt += $"  >> Error-{uit.berFoutCode}\r\n";
                }
            }
            catch (System.Exception ex)
            {
                // On an exception, the text built so far is kept and the message is appended.
                sTxt += "  >> \r\n";
                sTxt += $"  >> {ex.Message}\r\n";
                sTxt += "  >> \r\n";
            }
            // This runs on both paths, so the page always shows the report.
            tbText.Text = sTxt;
        }
    }
}
