using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;

namespace ScanSuite.Tests
{
    /// <summary>
    /// Points LocalApplicationData (Mono reads XDG_DATA_HOME) at a fresh folder, so the scanner
    /// folders the programs use start empty and the user's own stay untouched.
    /// </summary>
    public sealed class Scratch : IDisposable
    {
        public readonly string Root = Path.Combine(Path.GetTempPath(), "scansuite-" + Guid.NewGuid().ToString("N"));
        private readonly string m_strOldDataHome = Environment.GetEnvironmentVariable("XDG_DATA_HOME");

        public Scratch()
        {
            Directory.CreateDirectory(Root);
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", Root);
        }

        public string LocalData(string name)
        {
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), name);
        }

        /// <summary>Writes a picture whose left half has one gray level and right half another.</summary>
        public string TwoTone(string path, int left, int right, ImageFormat format)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            using (Bitmap bitmap = new Bitmap(64, 32))
            using (Graphics g = Graphics.FromImage(bitmap))
            {
                bitmap.SetResolution(200, 200);
                g.Clear(Color.FromArgb(left, left, left));
                using (Brush brush = new SolidBrush(Color.FromArgb(right, right, right))) g.FillRectangle(brush, 32, 0, 32, 32);
                bitmap.Save(path, format);
            }
            return path;
        }

        public void Dispose()
        {
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", m_strOldDataHome);
            Environment.SetEnvironmentVariable("ADFSPI_SHEETS", null);
            try { Directory.Delete(Root, true); } catch (IOException) { }
        }
    }
}
