using Xunit;
namespace ScanfieldSuite.Tests
{
    public class SmokeTest
    {
        [Fact]
        public void WpfTypesResolve()
        {
            Assert.NotNull(typeof(System.Windows.Controls.UserControl).BaseType);
        }
    }
}
