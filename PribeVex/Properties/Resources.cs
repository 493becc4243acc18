/*
 * Gives typed access to two bitmaps in the assembly's embedded resources, each looked up by name
 * through one shared ResourceManager on every property read.
 */
using System.Drawing;
using System.Resources;

namespace PribeVex.Properties
{
    /// <summary>
    /// Properties/Resources.resx 의 이미지
    /// </summary>
    internal static class Resources
    {
        private static readonly ResourceManager resourceMan = new ResourceManager("PribeVex.Properties.Resources", typeof(Resources).Assembly);

        internal static Bitmap LoadngRotationImg
        {
            // A name missing from the resources yields null here.
            get { return (Bitmap)resourceMan.GetObject("LoadngRotationImg"); }
        }

        internal static Bitmap 주의경고40x40
        {
            get { return (Bitmap)resourceMan.GetObject("주의경고40x40"); }
        }
    }
}
