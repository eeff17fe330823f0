/// <summary>
/// manages the license for the EO framework
/// </summary>
public static class EOLicense
{
    /// <summary>
    /// EvnedexXMLtoPDF calls this from its constructor, before any conversion.
    /// </summary>
    public static void AddLicense()
    {
        EO.Pdf.Runtime.AddLicense("YOUR-EO-PDF-LICENSE-KEY");
    }
}
