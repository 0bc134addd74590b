/*
 * Checks that InvalidParameterException formats the resource text with the name and value, then
 * appends a blank line and the explanation.
 */
using JALVAVEL.Setup.UI;
using Xunit;

namespace SP.Setup.UI.Tests
{
    public class UserMessageExceptionTests
    {
        [Fact]
        public void InvalidParameterMessageIsTheEmbeddedTextThenTheExplanation()
        {
            string message = new InvalidParameterException("InstallFolder", "/opt/other", "Choose the default folder.").Message;

            string expected = string.Format(Resource.Error_Invalid_Parameter_Value, "InstallFolder", "/opt/other");
            Assert.Contains("InstallFolder", expected);
            Assert.Contains("/opt/other", expected);
            Assert.Equal(expected + "\r\n\r\nChoose the default folder.", message);
        }
    }
}
