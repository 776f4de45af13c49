using System.Diagnostics;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class RoomTests
{
    const string Join = "wait 1; type ip 127.0.0.1; click Join; ";

    // Starts the example once a script (commands split by "; "), all at once, the first with firstArgs; returns each one's shows.
    static string[][] Run(string firstArgs, params string[] scripts)
    {
        var programs = scripts.Select((script, i) =>
        {
            var start = new ProcessStartInfo("dotnet", typeof(Program).Assembly.Location + (i == 0 ? " " + firstArgs : "")) { RedirectStandardInput = true, RedirectStandardOutput = true };
            start.Environment["INNOVATION_ADDRESS"] = "127.0.0.1";
            var program = Process.Start(start);
            program.StandardInput.Write(script.Replace("; ", "\n") + "\n");
            program.StandardInput.Close();
            return (program, output: program.StandardOutput.ReadToEndAsync());
        }).ToArray();
        foreach (var (program, _) in programs)
        {
            if (!program.WaitForExit(60000))
                program.Kill();
        }
        return programs.Select(p => p.output.Result.Split("== show").Skip(1).ToArray()).ToArray();
    }

    static string[] Players(string show) => show.Split('\n').Where(l => l.StartsWith("player")).ToArray();
    static string Player(string show, bool local) => Players(show).Single(l => l.Contains($"local={local}"));
    static string Get(string line, string key) => Regex.Match(line, key + @"=(\(.*?\)|\S+)").Groups[1].Value;

    [Fact]
    public void HostShowsTheRoomWithALocalAvatarAndMapsThePort()
    {
        var show = Run("", "click Host; wait 0.5; show")[0][0];
        Assert.Contains("ui menu=off inApp=on", show);
        Assert.Contains("upnp 7777/TCP 7777/UDP", show);
        Assert.Contains("owner=0 local=True", Players(show).Single());
    }

    [Fact]
    public void JoinByTheConfiguredInnovationAddressGivesBothProgramsBothAvatars()
    {
        var shows = Run("", "click Host; wait 2.5; show; wait 1", "wait 1; type ip innovation; click Join; wait 1; show; wait 1");
        Assert.Contains("ip text='127.0.0.1'", shows[1][0]);
        Assert.Contains("ui menu=off inApp=on", shows[1][0]);
        Assert.Contains("owner=1", Player(shows[1][0], true));
        Assert.Contains("owner=0", Player(shows[1][0], false));
        Assert.Contains("owner=0", Player(shows[0][0], true));
        Assert.Contains("owner=1", Player(shows[0][0], false));
    }

    [Fact]
    public void JoinWithNoIpShowsInvalidIpAndStaysOnTheMenu()
    {
        var shows = Run("", "type ip not-an-address; click Join; show")[0];
        Assert.All(shows, show => Assert.Contains("ui menu=on inApp=off", show));
        Assert.All(shows, show => Assert.Contains("ip text='' placeholder='Invalid Ip'", show));
        Assert.All(shows, show => Assert.Empty(Players(show)));
    }

    [Fact]
    public void DedicatedServerHasNoAvatarOrUiAndItsClientsSeeEachOther()
    {
        var shows = Run("-nographics", "wait 3; show; wait 1", Join + "wait 1.5; show; wait 1.5", "wait 1.5; type ip 127.0.0.1; click Join; wait 1; show; wait 1.5");
        Assert.Contains("ui none", shows[0][0]);
        Assert.Equal(2, Players(shows[0][0]).Count(p => p.Contains("local=False")));
        Assert.All(shows.Skip(1), s => Assert.Single(Players(s[0]), p => p.Contains("local=False")));
        Assert.Contains("owner=1", Player(shows[1][0], true));
        Assert.Contains("owner=2", Player(shows[2][0], true));
    }

    [Fact]
    public void LeavingReloadsTheMenuDropsTheAvatarAndClosesTheMapping()
    {
        var shows = Run("", "click Host; wait 2.5; show; click Disconnect; wait 0.5; show", Join + "wait 0.5; show; click Disconnect; wait 0.5; show");
        Assert.Equal(2, Players(shows[1][0]).Length);
        Assert.Single(Players(shows[0][0]));
        foreach (var show in new[] { shows[0][1], shows[1][1] })
        {
            Assert.Contains("ui menu=on inApp=off", show);
            Assert.Contains("gamemanagers=1", show);
            Assert.Contains("upnp\n", show);
            Assert.Empty(Players(show));
        }
    }

    [Fact]
    public void TheHostsVoicePlaysOnItsAvatarAtTheClient()
    {
        var host = Player(Run("", "click Host; wait 3", Join + "wait 1.5; show")[1][0], false);
        Assert.Contains("volume=1 muted=False playing=True", host);
        Assert.Contains("peak=0.50", host);
    }

    [Fact]
    public void MuteSilencesTheAvatarAtTheOthersAndUnmuteBringsTheVoiceBack()
    {
        var shows = Run("", "click Host; wait 2; click MuteBtn; wait 1; show; wait 1; click MuteBtn; wait 2", Join + "wait 2; show; wait 2.5; show");
        Assert.Contains("mute=on", Player(shows[0][0], true));
        Assert.Contains("muted=True playing=False samples=0", Player(shows[1][0], false));
        Assert.Contains("muted=False playing=True", Player(shows[1][1], false));
        Assert.Contains("peak=0.50", Player(shows[1][1], false));
    }

    [Fact]
    public void WebcamShowsInThePreviewAndOnTheAvatarAtTheClient()
    {
        var shows = Run("", "click Host; wait 3; show", Join + "wait 1.5; show");
        Assert.Contains("preview=WebCamTexture:256x256", shows[0][0]);
        Assert.Contains("webcam=Texture2D:256x256", Player(shows[1][0], false));
    }

    [Fact]
    public void RaisedHandShowsHereAndAtTheOthersUntilLowered()
    {
        var shows = Run("", "click Host; wait 2; click RaiseHand; wait 1; show; wait 1; click RaiseHand; wait 1; show; wait 1", Join + "wait 2; show; wait 2; show");
        Assert.Contains("hand=on", Player(shows[0][0], true));
        Assert.Contains("hand=on", Player(shows[1][0], false));
        Assert.Contains("hand=off", Player(shows[0][1], true));
        Assert.Contains("hand=off", Player(shows[1][1], false));
    }

    [Fact]
    public void WalkTurnStrafeAndLookReachTheOthers()
    {
        var shows = Run("", "click Host; wait 0.2; show; wait 1.8; axis Vertical 1; wait 2; show; axis Vertical 0; axis Horizontal 1; wait 1; show; axis Horizontal 0; " +
            "toggle; axis Mouse Y 1; wait 0.5; axis Mouse Y 0; axis Horizontal 1; wait 0.5; axis Horizontal 0; show; key LeftControl; wait 0.1; show; key LeftControl; wait 0.1; show; wait 2",
            Join + "wait 2; show; wait 4; show");
        var host = shows[0].Select(s => Player(s, true)).ToArray();
        Assert.Contains("pos=(0.00, 0.78, 0.00) yaw=0", host[0]);
        Assert.Contains("pos=(0.00, 0.00, 2.00) yaw=0", host[1]);
        Assert.Contains("pos=(0.00, 0.00, 2.00) yaw=30", host[2]);
        Assert.Contains("pos=(0.43, 0.00, 1.75) yaw=30 pitch=335", host[3]);
        Assert.Contains("cursor visible=True lock=None", shows[0][4]);
        Assert.Contains("cursor visible=False lock=Locked", shows[0][5]);
        Assert.Contains("walk=1", Player(shows[1][0], false));
        Assert.Contains("pitch=335", Player(shows[1][1], false));
    }

    [Fact]
    public void ColourKeysPaintBodyAndHeadHereAndAtTheOthers()
    {
        var shows = Run("", "click Host; wait 2; key 1; wait 1; show; wait 1; key 8; wait 1; show; wait 1", Join + "wait 2; show; wait 2; show");
        Assert.Contains("body=0066A1 head=0066A1", Player(shows[0][0], true));
        Assert.Contains("body=0066A1 head=0066A1", Player(shows[1][0], false));
        Assert.Contains("body=FF6319 head=FF6319", Player(shows[0][1], true));
        Assert.Contains("body=FF6319 head=FF6319", Player(shows[1][1], false));
    }

    [Fact]
    public void InsideTheBreakoutRoomThePlayersOutsideAreSilentAndTheReverse()
    {
        var shows = Run("", "click Host; wait 2.5; show; click BrkTP; wait 2; show; click EntranceTP; wait 1; show; wait 2; click BrkTP; wait 1; show; wait 1",
            Join + "wait 2.5; show; wait 3; click BrkTP; wait 3");
        Assert.Equal(new[] { "1", "0", "1", "1" }, shows[0].Select(s => Get(Player(s, false), "volume")));
        Assert.Contains("pos=(-4.00, 0.00, 27.00) yaw=0 pitch=0 walk=0 body=FFFFFF head=FFFFFF hand=off mute=off volume=0", Player(shows[1][0], false));
    }

    [Fact]
    public void TheItemAheadIsOutlinedUntilTheCameraLooksAway()
    {
        var shows = Run("", "click Host; wait 0.5; show; axis Horizontal 1; wait 1; show")[0];
        Assert.Contains("outline=on", shows[0]);
        Assert.Contains("outline=off", shows[1]);
    }

    [Fact]
    public void TeleportsPlaceTheLocalAvatar()
    {
        var shows = Run("", "click Host; wait 0.5; click ConfTP; wait 0.1; show; click BrkTP; wait 0.1; show; click GalTP; wait 0.1; show; click EntranceTP; wait 0.1; show")[0];
        Assert.Equal(new[] { "(42.00, 0.00, 18.00)", "(-4.00, 0.00, 27.00)", "(42.00, 0.00, 27.00)", "(0.00, 0.00, 0.00)" }, shows.Select(s => Get(Player(s, true), "pos")));
    }

    [Fact]
    public void MenusSwapPanelsThePopupGoesAndQuitEndsTheProgram()
    {
        var shows = Run("", "click Settings; show; click Settings; show; type name Ann; click Settings; click Settings; show; click Host; click Menu; show; " +
            "click Menu; show; type name2; click Menu; click Menu; click ControlsPopup; show; click Quit; wait 5; show")[0];
        Assert.Equal(6, shows.Length);
        Assert.Contains("menu=off inApp=off settings=on", shows[0]);
        Assert.Contains("menu=on inApp=off settings=off roomMenu=off popup=yes name=Guest", shows[1]);
        Assert.Contains("name=Ann", shows[2]);
        Assert.Contains("inApp=off settings=off roomMenu=on", shows[3]);
        Assert.Contains("inApp=on settings=off roomMenu=off", shows[4]);
        Assert.Contains("popup=no name=Guest", shows[5]);
    }

    [Fact]
    public void EscapeAndEFlipTheCursor()
    {
        var shows = Run("", "key E; wait 0.1; show; key Escape; wait 0.1; show")[0];
        Assert.Equal(new[] { "True", "False" }, shows.Select(s => Get(s, "visible")));
    }
}
