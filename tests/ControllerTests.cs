using System.IO;
using System.Linq;
using ELVAZO.NetworkClient.Model;
using Xunit;

namespace Tests
{
    public class ControllerTests
    {
        [Fact]
        public void SessionRunsThroughControllerAndResourceProvider()
        {
            var s = new Session().Run("PresentationConfig", "SCREEN|PGTEST0001|MASK1", "FIELD|KUNDE|4711", "SHOW");
            Assert.Single(s.View.Screens);
            Assert.Equal("4711", s.View.Screens[0].Elements.OfType<ScreenField>().Single().Data);
            Assert.True(s.View.Uninitialized);
            Assert.Contains("<LastUserId>USER</LastUserId>", File.ReadAllText(Path.Combine(Session.Root, "ELVAZO Network Client .NET", "logininfo.xml")));
        }
    }
}
