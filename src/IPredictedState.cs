using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Net;

namespace CYLATO
{
    /// <summary>
    /// Common interface for both the server and client forms of predicted player state.
    /// </summary>
    /// <typeparam name="TState">Type of structure encapsulating this player's state.</typeparam>
    public interface IPredictedState<TState> where TState : struct
    {
        /// <summary>
        /// Advances the state from move and turret stick vectors and a packed buttons value.
        /// </summary>
        void Update(Vector2 moveInput, Vector2 turretInput, int buttonsInput);

        /// <summary>
        /// WriteNetworkPacket and ReadNetworkPacket must handle the same fields in the same order,
        /// because packets are read back sequentially.
        /// </summary>
        void WriteNetworkPacket(PacketWriter packet);
        void ReadNetworkPacket(PacketReader packet);

        /// <summary>
        /// Fills this state by blending snapshots a and b by the weight t, with both passed by
        /// reference to avoid copying the struct.
        /// </summary>
        void Lerp(ref TState a, ref TState b, float t);
    }


}
