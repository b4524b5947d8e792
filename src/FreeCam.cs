using System;
using HarmonyLib;
using UnityEngine;

namespace FreeCamBuildAndTerrainTweaks
{
    // Press the toggle key while the hammer is out to unshackle the camera from your character so it can
    // fly freely within MaxDistance, with the movement keys, the up/down keys and mouse look, while the
    // normal placement mode keeps working.
    internal static class FreeCam
    {
        internal static bool Active { get; private set; }

        private static Vector3 _position;
        private static float _yaw, _pitch;
        private static float _savedPlaceDistance;
        private const float FastMultiplier = 4f;

        // Player.TakeInput() is bound once through reflection. Falls back to "always can input" if it
        // can't be found.
        private static readonly Func<Player, bool> TakeInputFn = MakeTakeInput();

        /// <summary>
        /// The delegate is open-instance, so its argument is the Player the method runs on.
        /// </summary>
        private static Func<Player, bool> MakeTakeInput()
        {
            var method = AccessTools.Method(typeof(Player), "TakeInput");
            return method != null
                ? (Func<Player, bool>)Delegate.CreateDelegate(typeof(Func<Player, bool>), method)
                : _ => true;
        }

        // Also blocked while the piece selection menu is open.
        private static bool CanInput(Player player)
            => TakeInputFn(player) && !Hud.IsPieceSelectionVisible();

        internal static void Tick()
        {
            Player player = Player.m_localPlayer;

            if (Active)
            {
                // Free-cam ends automatically on death, when leaving place mode, or when the
                // player or camera is gone.
                if (player == null || player.IsDead() || !player.InPlaceMode() || GameCamera.instance == null)
                {
                    Leave(player);
                    return;
                }
            }

            // Uses TakeInput alone, not CanInput, so the toggle still works while the piece
            // selection menu is open.
            if (player == null || !Plugin.ToggleKey.Value.IsDown() || !TakeInputFn(player))
            {
                return;
            }

            if (Active)
            {
                Leave(player);
                return;
            }

            if (!player.InPlaceMode() || GameCamera.instance == null)
            {
                return;
            }

            Enter(player);
        }

        private static void Enter(Player player)
        {
            Transform cam = GameCamera.instance.transform;
            _position = cam.position;
            _yaw = cam.eulerAngles.y;
            _pitch = cam.eulerAngles.x;
            // eulerAngles.x runs from 0 to 360. Looking 10° up reads 350 and becomes -10, so the
            // ±89 clamp works.
            if (_pitch > 180f)
            {
                _pitch -= 360f;
            }

            // Widen the placement reach so pieces can still be placed when the camera is far from
            // the character.
            _savedPlaceDistance = player.m_maxPlaceDistance;
            // For example, a MaxDistance of 100 gives a reach of 155 m.
            player.m_maxPlaceDistance = Plugin.MaxDistance.Value + 55f;

            Active = true;
            player.Message(MessageHud.MessageType.TopLeft, "Free-cam on");
        }

        private static void Leave(Player player)
        {
            if (!Active)
            {
                return;
            }

            // Cleared before the null check, so free-cam still ends when the player is gone. The
            // saved reach is only restored when there is a player to restore it on.
            Active = false;
            // With no local player left there's nothing to restore or notify.
            if (player != null)
            {
                player.m_maxPlaceDistance = _savedPlaceDistance;
                player.Message(MessageHud.MessageType.TopLeft, "Free-cam off");
            }
        }

        private static void MoveCamera(float dt)
        {
            Player player = Player.m_localPlayer;
            Transform cam = GameCamera.instance.transform;

            // Without input, the camera stays where it is but is still held within range of the
            // character below.
            if (CanInput(player))
            {
                Vector2 mouse = ZInput.GetMouseDelta() * PlayerController.m_mouseSens;
                if (PlayerController.m_invertMouse)
                {
                    mouse.y = -mouse.y;
                }

                _yaw += mouse.x;
                // Clamped just short of straight up/down.
                _pitch = Mathf.Clamp(_pitch - mouse.y, -89f, 89f);
                Quaternion rot = Quaternion.Euler(_pitch, _yaw, 0f);

                Vector3 move = Vector3.zero;
                if (ZInput.GetButton("Forward")) { move += rot * Vector3.forward; }
                if (ZInput.GetButton("Backward")) { move -= rot * Vector3.forward; }
                if (ZInput.GetButton("Right")) { move += rot * Vector3.right; }
                if (ZInput.GetButton("Left")) { move -= rot * Vector3.right; }
                if (ZInput.GetKey(Plugin.UpKey.Value, true)) { move += Vector3.up; }
                if (ZInput.GetKey(Plugin.DownKey.Value, true)) { move -= Vector3.up; }

                float speed = Plugin.Speed.Value * (ZInput.GetButton("Run") ? FastMultiplier : 1f);
                // Normalized only above length 1, so diagonals are not faster: forward plus right
                // (≈1.41) becomes 1. At Speed 10, holding Run gives 40 m/s.
                if (move.sqrMagnitude > 1f)
                {
                    move.Normalize();
                }

                _position += move * speed * dt;
            }

            // Checked every frame, so a character that moves drags the camera along. With a max of
            // 100, an offset of 120 is pulled back to 100 in the same direction.
            Vector3 offset = _position - player.transform.position;
            float max = Plugin.MaxDistance.Value;
            if (offset.sqrMagnitude > max * max)
            {
                _position = player.transform.position + offset.normalized * max;
            }

            cam.SetPositionAndRotation(_position, Quaternion.Euler(_pitch, _yaw, 0f));
        }

        [HarmonyPatch(typeof(GameCamera), "UpdateCamera")]
        private static class GameCamera_UpdateCamera_Patch
        {
            private static bool Prefix(float dt)
            {
                if (!Active || Player.m_localPlayer == null)
                {
                    return true;
                }

                MoveCamera(dt);
                // Skipping vanilla UpdateCamera stops it from overwriting the free-cam position
                // this frame.
                return false;
            }
        }

        // Lets the player look around with the mouse without their character also turning with it.
        [HarmonyPatch(typeof(PlayerController), "TakeInput")]
        private static class PlayerController_TakeInput_Patch
        {
            private static void Postfix(ref bool __result)
            {
                if (Active)
                {
                    __result = false;
                }
            }
        }
    }
}
