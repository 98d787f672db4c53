/*
 * Runs the built BitmapResources program under Mono in a fresh temporary folder, then checks that
 * the resx it writes holds the GIF as its first entry, at the same size as the source image.
 */
using System.Collections;
using System.Drawing;
using System.IO;
using System.Resources;
using Xunit;

namespace Lansara.Tests
{
	public class BitmapResourcesTests
	{
		[Fact]
		public void ExportsMsdnGifIntoResx()
		{
			string project = Path.Combine(Repo.Root, "BitmapResources");
			string work = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
			// The program runs in work/bin/Debug while the GIF is copied to work itself, two
			// folders above its working directory.
			string run = Path.Combine(work, "bin", "Debug");
			Directory.CreateDirectory(run);
			File.Copy(Path.Combine(project, "msdn.gif"), Path.Combine(work, "msdn.gif"));

			Assert.Equal(0, Repo.RunMono(Path.Combine(project, "bin", "Debug", "BitmapResources.exe"), run));

			using (ResXResourceReader reader = new ResXResourceReader(Path.Combine(run, "BitmapResources.resx")))
			using (Image expected = Image.FromFile(Path.Combine(project, "msdn.gif")))
			{
				IDictionaryEnumerator entry = reader.GetEnumerator();
				Assert.True(entry.MoveNext());
				Assert.Equal("msdn.gif", entry.Key);
				Assert.Equal(expected.Size, ((Image)entry.Value).Size);
			}
		}
	}
}
