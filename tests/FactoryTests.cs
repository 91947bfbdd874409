/*
 * Checks that the factory maps a platform name, even padded with spaces, to its class, and gives
 * null for an unknown name.
 */
using Xunit;

namespace Torvoza.Eip.Tests
{
    public class FactoryTests
    {
        [Fact]
        public void KnownNameGivesThatClassAndUnknownNameGivesNull()
        {
            Assert.IsType<Weimeng>(VIPExtendFactory.GetCustomerVIPApi(" Weimeng "));
            Assert.Null(VIPExtendFactory.GetCustomerVIPApi("NoSuchPlatform"));
        }
    }
}
