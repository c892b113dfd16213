using System.Xml;
using Xunit;

namespace Tests
{
    public class ShellTests
    {
        [Fact]
        public void TheProgramEndsWithItsMainWindowThoughTheEventsWindowsOnlyHide()
        {
            // App.xaml is copied beside the tests: WPF can't start here, so its setting is read.
            XmlDocument app = new XmlDocument();
            app.Load("App.xaml");

            Assert.Equal("OnMainWindowClose", app.DocumentElement.Attributes["ShutdownMode"]?.Value);
        }
    }
}
