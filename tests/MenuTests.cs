/*
 * Boots the host and checks it lands in MainMenu with background running on, as the scene command
 * also reports.
 */
using UnityEngine;
using Xunit;

namespace Tests
{
    public class MenuTests : HostTest
    {
        [Fact]
        public void BootLoadsMainMenuAndRunsInBackground()
        {
            string output = Host.Boot();
            Assert.Contains("scene MainMenu", output);
            Assert.True(Application.runInBackground);
            Assert.Equal("scene MainMenu\n", Run("scene"));
        }
    }
}
