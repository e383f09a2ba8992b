namespace PQA_PC
{
    /// <summary>
    /// Size and resolution of a chart image rendered for print; a Height of 0 follows the on-screen aspect ratio.
    /// </summary>
    public class PrintOption
    {
        public int Width { get; set; }
        public int Height { get; set; }
        public int Dpi { get; set; }
    }
}
