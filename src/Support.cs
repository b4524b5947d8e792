using System;
using UnityEngine;

namespace FreeCamBuildAndTerrainTweaks
{
    // The values of the Display settings that shape the support read-out.
    internal enum SupportFormat { Number, Percentage, Both }

    internal enum SupportPosition { Below, Above, Left, Right }

    internal enum SupportDirection { Horizontal, Vertical1, Vertical2 }

    // Draws the structural support of the piece the hammer aims at, next to the game's health bar.
    // Display settings are local, so they are read through Value.
    internal static class Support
    {
        private delegate void MaterialProperties(WearNTear piece, out float maxSupport, out float minSupport, out float horizontalLoss, out float verticalLoss);

        // GetMaterialProperties is private, so it is bound once through reflection.
        private static readonly MaterialProperties GetMaterialProperties = (MaterialProperties)Delegate.CreateDelegate(
            typeof(MaterialProperties), HarmonyLib.AccessTools.Method(typeof(WearNTear), "GetMaterialProperties"));

        // Half the health bar's width and height in pixels, with a small margin.
        private const float BarHalfWidth = 110f, BarHalfHeight = 15f;

        internal static void Draw()
        {
            Player player = Player.m_localPlayer;
            if (!Plugin.ShowSupport.Value || player == null || !player.InPlaceMode()
                || Hud.instance == null || !Hud.instance.m_pieceHealthRoot.gameObject.activeSelf)
            {
                return;
            }

            Piece piece = player.GetHoveringPiece();
            WearNTear wear = piece == null ? null : piece.GetComponent<WearNTear>();
            if (wear == null)
            {
                return;
            }

            // Counted from the collapse point, so 0 means the piece falls.
            GetMaterialProperties(wear, out float maxSupport, out float minSupport, out _, out _);
            float support = Mathf.Max(0f, wear.GetSupport() - minSupport);
            float most = maxSupport - minSupport;
            string number = Mathf.RoundToInt(support) + "/" + Mathf.RoundToInt(most);
            string percent = Mathf.RoundToInt(100f * support / most) + "%";
            SupportFormat format = Plugin.SupportStyle.Value;
            string text = format == SupportFormat.Number ? number : format == SupportFormat.Percentage ? percent : number + " (" + percent + ")";

            // The size is estimated from the text's length; turned text stands upright.
            GUIStyle style = new GUIStyle(GUI.skin.label) { fontSize = Plugin.SupportFontSize.Value };
            float width = text.Length * style.fontSize * 0.6f, height = style.fontSize * 1.5f;
            SupportDirection direction = Plugin.SupportReading.Value;
            bool turned = direction != SupportDirection.Horizontal;
            float across = turned ? height : width, down = turned ? width : height;

            // Screen space counts up from the bottom, the GUI down from the top.
            Vector3 bar = Hud.instance.m_pieceHealthRoot.position;
            Vector2 centre = new Vector2(bar.x, Screen.height - bar.y);
            switch (Plugin.SupportPlacement.Value)
            {
                case SupportPosition.Below: centre.y += BarHalfHeight + down / 2f; break;
                case SupportPosition.Above: centre.y -= BarHalfHeight + down / 2f; break;
                case SupportPosition.Left: centre.x -= BarHalfWidth + across / 2f; break;
                case SupportPosition.Right: centre.x += BarHalfWidth + across / 2f; break;
            }

            // Vertical1 turns clockwise. The turn is undone so that nothing drawn later is turned.
            float angle = direction == SupportDirection.Vertical1 ? 90f : turned ? -90f : 0f;
            GUIUtility.RotateAroundPivot(angle, centre);
            GUI.Label(new Rect(centre.x - width / 2f, centre.y - height / 2f, width, height), text, style);
            GUIUtility.RotateAroundPivot(-angle, centre);
        }
    }
}
