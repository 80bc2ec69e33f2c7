namespace MoireMaker
{
    /// <summary>
    /// The display panel. DoubleBuffered is protected in Panel, so this subclass turns it on to
    /// keep the image from flickering while a render repaints it row by row.
    /// </summary>
    public class DrawPanel : System.Windows.Forms.Panel
    {
        public DrawPanel()
        {
            this.DoubleBuffered = true;
        }
    }
}
