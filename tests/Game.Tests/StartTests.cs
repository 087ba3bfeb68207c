/*
 * Checks that a fresh host starts in the hangar scene with the main camera listed.
 */
using Xunit;

namespace Game.Tests
{
    public class StartTests : HostTest
    {
        [Fact]
        public void StartsInTheHangarAndListsIt()
        {
            string list = Run("list");
            Assert.StartsWith("scene hangar", list);
            Assert.Contains("Main Camera", list);
        }
    }
}
