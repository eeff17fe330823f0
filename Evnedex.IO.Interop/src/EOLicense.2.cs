/*
 * Registers a license string with the EO.Pdf runtime through one static call.
 */
using EO.Pdf;

public static class EOLicense
{
    public static void AddLicense()
    {
        Runtime.AddLicense("YOUR_EO_PDF_LICENSE_KEY");
    }
}
