public partial class aastra_Config {
    
    /// <summary>
    /// Controllo TextBox1.
    /// </summary>
    /// <remarks>
    /// Campo generato automaticamente.
    /// Per modificare, spostare la dichiarazione del campo dal file di progettazione al file code-behind.
    /// </remarks>
    protected global::System.Web.UI.WebControls.TextBox TextBox1;
    
    /// <summary>
    /// Controllo TextBox2.
    /// </summary>
    /// <remarks>
    /// Campo generato automaticamente.
    /// Per modificare, spostare la dichiarazione del campo dal file di progettazione al file code-behind.
    /// </remarks>
    protected global::System.Web.UI.WebControls.TextBox TextBox2;
    
    /// <summary>
    /// Controllo TextBox3.
    /// </summary>
    /// <remarks>
    /// Campo generato automaticamente.
    /// Per modificare, spostare la dichiarazione del campo dal file di progettazione al file code-behind.
    /// </remarks>
    protected global::System.Web.UI.WebControls.TextBox TextBox3;
    
    /// <summary>
    /// Controllo TextBox4.
    /// </summary>
    /// <remarks>
    /// Campo generato automaticamente.
    /// Per modificare, spostare la dichiarazione del campo dal file di progettazione al file code-behind.
    /// </remarks>
    protected global::System.Web.UI.WebControls.TextBox TextBox4;
    
    /// <summary>
    /// Controllo TextBox5.
    /// </summary>
    /// <remarks>
    /// Campo generato automaticamente.
    /// Per modificare, spostare la dichiarazione del campo dal file di progettazione al file code-behind.
    /// </remarks>
    protected global::System.Web.UI.WebControls.TextBox TextBox5;
    
    /// <summary>
    /// Controllo TextBox6.
    /// </summary>
    /// <remarks>
    /// Campo generato automaticamente.
    /// Per modificare, spostare la dichiarazione del campo dal file di progettazione al file code-behind.
    /// </remarks>
    protected global::System.Web.UI.WebControls.TextBox TextBox6;
    
    /// <summary>
    /// Controllo Button1.
    /// </summary>
    /// <remarks>
    /// Campo generato automaticamente.
    /// Per modificare, spostare la dichiarazione del campo dal file di progettazione al file code-behind.
    /// </remarks>
    protected global::System.Web.UI.WebControls.Button Button1;
    
    /// <summary>
    /// Controllo Button3.
    /// </summary>
    /// <remarks>
    /// Campo generato automaticamente.
    /// Per modificare, spostare la dichiarazione del campo dal file di progettazione al file code-behind.
    /// </remarks>
    protected global::System.Web.UI.WebControls.Button Button3;
    
    /// <summary>
    /// Controllo Button2.
    /// </summary>
    /// <remarks>
    /// Campo generato automaticamente.
    /// Per modificare, spostare la dichiarazione del campo dal file di progettazione al file code-behind.
    /// </remarks>
    protected global::System.Web.UI.WebControls.Button Button2;
    
    /// <summary>
    /// Controllo form1.
    /// </summary>
    /// <remarks>
    /// Campo generato automaticamente.
    /// Per modificare, spostare la dichiarazione del campo dal file di progettazione al file code-behind.
    /// </remarks>
    protected global::System.Web.UI.HtmlControls.HtmlForm form1;
}
