/*
 * Handles a tap on a board cell for the magic wand. A null cell is refused with false. A cell that
 * CheckApplyBlockers rejects cancels the active skill and locks input for 0.2 seconds, and no
 * charge is spent. Any other cell goes to the skill manager's wand effect, after which the skill
 * is deactivated, one charge is spent and input stays locked.
 */
using Zenrevik;
using Match3;

namespace Assets.Scripts.skills
{
    public class PowerUpMagicWand : Skill
{
        private MatchCell _cell;

        public PowerUpMagicWand()
        {
        }
        #region Public methods

        public override bool CellPress(MatchCell cell)
        {
            if (cell == null)
            {
                return false;
            }
                       
            _cell = cell;

            if (CheckApplyBlockers(_cell))
            {
                _cell = null;
                SingletonBehaviour<GameGlobals>.Instance.Skills.ActiveSkill = null;
                SingletonBehaviour<GameGlobals>.Instance.BlockInput = true;
                TimeBomb.Create(null, 0.2f, "handskillPause").OnComplete += delegate
                {
                    SingletonBehaviour<GameGlobals>.Instance.BlockInput = false;                  
                };
                return true;
            }

            SingletonBehaviour<GameGlobals>.Instance.Skills.EffectMagicWand(Id, _cell);
            SingletonBehaviour<GameGlobals>.Instance.Skills.ActiveSkill = null;
            SingletonBehaviour<GameGlobals>.Instance.Skills.DecreaceCount(Id, 1);

            // No timer releases this lock, unlike the blocked path above.
            SingletonBehaviour<GameGlobals>.Instance.BlockInput = true;
            return true;
        }

        #endregion

        public override void Reset()
        {
            base.Reset();
            _cell = null;
        }
}
}
