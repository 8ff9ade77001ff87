/*
 * Pairs a WindowType with an info string, both set by the constructor and later mutable.
 */
namespace VelvaZo.WindowHandler
{
    public class InfoStrData
    {
        public InfoStrData(WindowType type, string infostring)
        {
            this.type = type;
            this.infostring = infostring;
        }

        public WindowType type { get; set; }
        public string infostring { get; set; }
       
    }
}
