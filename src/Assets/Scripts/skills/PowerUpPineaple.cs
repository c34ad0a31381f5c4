/*
 * Inherits all cell-press behaviour from PowerUpBomb, which branches on this Id.
 */
using Zenrevik;
using Match3;
using UnityEngine;

namespace Assets.Scripts.skills
{
    public class PowerUpPineaple : PowerUpBomb
{
    public PowerUpPineaple()
    {
    }
    #region Public methods

    #endregion
}
}
