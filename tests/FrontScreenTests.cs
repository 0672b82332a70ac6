/*
 * Checks the front screen: the user shown, the two start buttons, the front music, and six car
 * colours of 16 images each. It also checks that a second host reports the same InstanceID. A
 * theory shows that the un init param wins over the page's ?u query value. Another calls the
 * page's private CreateColoredImage on a two-pixel bitmap and checks the result for each colour.
 */
using System.Collections;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Xunit;

public class FrontScreenTests
{
    [Fact]
    public void StartShowsTheUserTheButtonsTheMusicAndRecolouredCarsAndKeepsTheInstanceID()
    {
        GameHost first = new GameHost();
        string screen = first.Show();
        Assert.Contains("#userLogin \"Guest\"", screen);
        Assert.Contains("#race \"Race\"", screen);
        Assert.Contains("#timeTrials \"Time Trials\"", screen);
        Assert.Contains("#ElementFrontMusic playing", screen);
        // CarImages is read from the assembly the host loaded, not from the test's own reference.
        IDictionary carImages = (IDictionary)first.Static("Soccer_World_Cup.Components.Common", "CarImages");
        Assert.Equal(6, carImages.Count);
        foreach (IDictionary colour in carImages.Values)
        {
            Assert.Equal(16, colour.Count);
        }

        string instanceID = (string)first.Static("Soccer_World_Cup.Components.Common", "InstanceID");
        GameHost second = new GameHost("un=alice");
        Assert.Contains("#userLogin \"alice\"", second.Show());
        // The second host, started with other init params, must report the same InstanceID as the
        // first.
        Assert.Equal(instanceID, second.Static("Soccer_World_Cup.Components.Common", "InstanceID"));
    }

    [Theory]
    [InlineData("?u=bob", "un=alice", "alice")]
    [InlineData("?u=bob", "un=", "Guest")]
    [InlineData("?u=bob", "edit=false", "bob")]
    [InlineData("?u=", "edit=false", "Guest")]
    public void TheInitParamComesBeforeTheQueryString(string query, string initParam, string shown)
    {
        // An empty un still wins and shows Guest, while edit=false gives no un, so ?u=bob shows.
        // An empty ?u falls back to Guest.
        Assert.Contains("#userLogin \"" + shown + "\"", new GameHost(query, initParam).Show("userLogin"));
    }

    [Theory]
    [InlineData("Yellow", 200, 200, 10)]
    [InlineData("Green", 52, 168, 42)]
    [InlineData("Blue", 136, 136, 136)]
    [InlineData("White", 232, 232, 232)]
    [InlineData("Magenta", 200, 84, 200)]
    [InlineData("Red", 200, 20, 10)]
    public void CarRecolouringChangesOnlyRedPixels(string colour, int red, int green, int blue)
    {
        GameHost game = new GameHost();
        WriteableBitmap source = new WriteableBitmap(2, 1);
        source.Pixels[0] = unchecked((int)0xFFC8140A);
        source.Pixels[1] = unchecked((int)0x80646464);
        // The colour is looked up by name as a static property of Colors.
        Color newColor = (Color)typeof(Colors).GetProperty(colour).GetValue(null);
        // CreateColoredImage is private, so it is found with NonPublic | Instance flags and
        // invoked on the page.
        WriteableBitmap colored = (WriteableBitmap)game.Host.Page.GetType().GetMethod("CreateColoredImage", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic)
            .Invoke(game.Host.Page, new object[] { source, newColor });
        // The expected pixel is opaque ARGB: for Green (52, 168, 42) that is 0xFF000000 | 52 << 16
        // | 168 << 8 | 42 = 0xFF34A82A.
        Assert.Equal(unchecked((int)0xFF000000) | (red << 16) | (green << 8) | blue, colored.Pixels[0]);
        // The second pixel must come back exactly as it was.
        Assert.Equal(source.Pixels[1], colored.Pixels[1]);
    }
}
