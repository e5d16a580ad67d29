/*
 * Boots the game through GameDriver, waits, then checks the scene listing for the main window
 * camera and four inactive menu buttons, and checks the log for error or exception lines.
 */
using System.Linq;
using Xunit;

public class StartTests
{
    [Fact]
    public void BootsIntoTheMainMenu()
    {
        using (GameDriver lGame = new GameDriver())
        {
            lGame.Send("wait 3");
            var lLook = lGame.Look();

            // Needs an exact line in the listing, while the button checks only need a line
            // containing the name.
            Assert.Contains("camera \"Main Window\" depth 1", lLook);
            Assert.Contains(lLook, iLine => iLine.Contains("Button_StartRun_Inactive"));
            Assert.Contains(lLook, iLine => iLine.Contains("Button_CharacterSelector_Inactive"));
            Assert.Contains(lLook, iLine => iLine.Contains("Button_Castle_Inactive"));
            Assert.Contains(lLook, iLine => iLine.Contains("Button_Crate_Inactive"));
            Assert.DoesNotContain(lGame.log, iLine => iLine.StartsWith("[Error]") || iLine.StartsWith("[Exception]"));
        }
    }
}
