public partial class _Default {
    
    /// <summary>
    /// Controllo form1.
    /// </summary>
    /// <remarks>
    /// Campo generato automaticamente.
    /// Per modificare, spostare la dichiarazione del campo dal file di progettazione al file code-behind.
    /// </remarks>
    protected global::System.Web.UI.HtmlControls.HtmlForm form1;
}
