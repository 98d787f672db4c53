/*
 * Loads a GIF from a relative path and stores it in a .resx file under the key msdn.gif.
 */
using System;
using System.Drawing;
using System.Resources;
using System.ComponentModel.Design;

namespace BitmapResources
{
    class GifResourceExporter
    {
        [STAThread]
        static void Main(string[] args)
        {
            Image image = Image.FromFile(@"../../msdn.gif");
            ResXResourceWriter resx = new ResXResourceWriter("BitmapResources.resx");

            resx.AddResource("msdn.gif", image);
            // Close writes out the added resource, so it must come after every AddResource call.
            resx.Close();
        }
    }
}
