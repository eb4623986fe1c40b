/*
 * Checks the AddRef/Release counter: both return the new count, an AutoQuit adds one reference
 * until disposed, and a second Dispose gives nothing back.
 */
using GarteRia.Drm.Pub;
using Xunit;

namespace GarteRia.Tests
{
    public class WsdResistantServiceTests
    {
        [Fact]
        public void AutoQuitHoldsOneReferenceForItsLifetime()
        {
            // AddRef returns the count after adding, so minus one is the count before; the Release
            // then restores it.
            var before = WsdResistantService.AddRef() - 1;
            Assert.Equal(before, WsdResistantService.Release());

            using (new WsdResistantService.AutoQuit())
            {
                Assert.Equal(before + 2, WsdResistantService.AddRef());
                WsdResistantService.Release();
            }

            // A second Dispose must not give the reference back twice.
            var quit = new WsdResistantService.AutoQuit();
            quit.Dispose();
            quit.Dispose();
            Assert.Equal(before + 1, WsdResistantService.AddRef());
            Assert.Equal(before, WsdResistantService.Release());
        }
    }
}
