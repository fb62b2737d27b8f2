using System.Linq;
using Xunit;

public class AccountTests : AppTest
{
    [Fact]
    public void InvalidEmailShowsItsMessageAndSendsNoRequest()
    {
        Do("type loginEmailField not-an-email", "type passwordField secret1", "click loginButton");

        Assert.True(Until(() => Shown("ErrorMessage(Clone)") == "Indtast venligst en gyldig e-mail!"));
        Assert.DoesNotContain(log, line => line.StartsWith("url is"));
    }
}
