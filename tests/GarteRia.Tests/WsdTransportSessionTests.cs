/*
 * Writes seven bytes to a temp file and checks WsdTransportSession: ReadAt copies from a file
 * offset into a buffer offset and returns the count, GetData hands out fixed-size records with a
 * short last one, and errors surface as Win32Exception.
 */
using System.ComponentModel;
using System.IO;
using GarteRia.Drm.Pub;
using Xunit;

namespace GarteRia.Tests
{
    public class WsdTransportSessionTests
    {
        [Fact]
        public void ReadsAndSlicesContent()
        {
            var path = Path.GetTempFileName();
            File.WriteAllBytes(path, new byte[] { 1, 2, 3, 4, 5, 6, 7 });

            using (var session = WsdTransportSession.Create(path))
            {
                var buffer = new byte[6];
                // Offset 4 leaves three bytes, so only three of the four requested land at buffer
                // index 2 onward.
                Assert.Equal(3, session.ReadAt(4, buffer, 2, 4));
                Assert.Equal(new byte[] { 0, 0, 5, 6, 7, 0 }, buffer);

                var record = new byte[4];
                Assert.Equal(4, session.GetData(0, record, 4, 4));
                Assert.Equal(new byte[] { 1, 2, 3, 4 }, record);
                Assert.Equal(3, session.GetData(1, record, 4, 4));
                Assert.Equal(new byte[] { 5, 6, 7 }, record[..3]);
                Assert.Throws<Win32Exception>(() => session.GetData(2, record, 4, 4));
            }
            File.Delete(path);

            // The native error reaches the exception: ENOENT for a missing file.
            Assert.Equal(2, Assert.Throws<Win32Exception>(() => WsdTransportSession.Create(path)).NativeErrorCode);
        }
    }
}
