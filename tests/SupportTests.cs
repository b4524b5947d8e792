/*
 * Checks the support readout the plugin draws next to the health bar of the piece under the
 * cursor. The test places a wood wall 4 m up and sets it as the hovered piece. It then reads the
 * captured `GUI.Label` calls as the format, side and reading direction settings change. Nothing is
 * drawn while the option is off or nothing is hovered.
 */
using FreeCamBuildAndTerrainTweaks;
using UnityEngine;
using Xunit;

public class SupportTests
{
    [Fact]
    public void The_support_of_the_aimed_at_piece_is_drawn_by_the_health_bar()
    {
        Player player = World.Load();
        // 4 m up, wood keeps half of its 100: 40 above its collapse point of 10, out of 90.
        Piece wall = World.Add<Piece>(new Vector3(0f, 4f, 0f));
        wall.gameObject.AddComponent<WearNTear>();
        World.Field(player, "m_hoveringPiece").SetValue(wall);
        World.Frames(1);
        Assert.DoesNotContain("GUI.Label", World.Output.ToString());

        Plugin.ShowSupport.Value = true;
        World.Frames(1);
        // The full line gives the label rectangle, font size, colour, rotation and pivot. The text
        // shows 40 of 90 support, and 40/90 is about 44.4%, shown as 44%.
        Assert.Contains("GUI.Label (901, 615, 119, 27) size 18 colour RGBA(1.00, 1.00, 1.00, 1.00) turn 0 about (960, 628): 40/90 (44%)", World.Output.ToString());
        Plugin.SupportStyle.Value = SupportFormat.Number;
        Plugin.SupportPlacement.Value = SupportPosition.Right;
        Plugin.SupportReading.Value = SupportDirection.Vertical1;
        World.Frames(1);
        // Vertical reading rotates the label 90° about a pivot to the right of the bar.
        Assert.Contains("turn 90 about (1084, 600): 40/90", World.Output.ToString());
        Plugin.SupportStyle.Value = SupportFormat.Percentage;
        World.Frames(1);
        Assert.Contains(": 44%", World.Output.ToString());

        World.Field(player, "m_hoveringPiece").SetValue(null);
        // Clearing the captured output first means the absence check covers only the next frame.
        World.Output.GetStringBuilder().Clear();
        World.Frames(1);
        Assert.DoesNotContain("GUI.Label", World.Output.ToString());
    }
}
