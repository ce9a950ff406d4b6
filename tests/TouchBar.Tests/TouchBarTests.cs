using System;
using System.Drawing;
using System.IO;
using TouchCenter;
using Xunit;

namespace TouchBar.Tests
{
    public class TouchBarTests
    {
        [Fact]
        public void PenCheckerCachesNoFailedCheck()
        {
            // Without Check32.dll each call tries the native check again and throws, which the
            // start shows as "Cannot get the hardware information!".
            Assert.ThrowsAny<Exception>(() => PenChecker.Check());
            Assert.ThrowsAny<Exception>(() => PenChecker.Check());
        }

        [Fact]
        public void ProgramIconSplitsIntoTheImagesOfItsIcon()
        {
            // TouchBar.exe carries ico.ico as its program icon.
            IconExtractor extractor = new IconExtractor(typeof(PenChecker).Assembly.Location);
            Icon[] icons = IconExtractor.SplitIcon(extractor.GetIcon(0));

            byte[] ico = File.ReadAllBytes(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ico.ico"));
            Assert.Equal(BitConverter.ToUInt16(ico, 4), icons.Length);
            for (int i = 0; i < icons.Length; i++)
            {
                Assert.Equal(ico[6 + 16 * i], icons[i].Width);
                Assert.Equal(ico[7 + 16 * i], icons[i].Height);
            }
        }

        [Fact]
        public void IconExtractorRefusesAFileThatIsNoProgram()
        {
            string path = Path.GetTempFileName();
            File.WriteAllText(path, "C:\\Windows\\notepad.exe\r\n");
            try
            {
                Assert.ThrowsAny<Exception>(() => new IconExtractor(path));
            }
            finally
            {
                File.Delete(path);
            }
        }
    }
}
