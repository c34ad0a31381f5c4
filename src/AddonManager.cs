using System.Collections.Generic;
using Match3;

/// <summary>
/// Holds the add-ons of one level and passes the level's events on to them. Every level has all
/// four; each finds its own objects (Monster, Portal, Elevator components) under the level in
/// Initialize, so an add-on with nothing on the level simply has nothing to do.
/// </summary>
public class AddonManager
{
    public readonly Monsters Monsters = new Monsters();
    public readonly Portals Portals = new Portals();
    public readonly Elevators Elevators = new Elevators();
    public readonly BotAI Bot = new BotAI { Settings = new BotSettings() };

    private readonly List<Addon> _addons;
    private Portal[] _portals = new Portal[0];

    // Set by PlayerMove; the next calm field gives the between-moves add-ons their turn.
    private bool _playerMoved;
    // Cleared whenever the field is marked, so the turn is taken once per settle.
    private bool _calm;

    /// <summary>
    /// While set, monsters hold their feedback timers; a tutorial clears it when it ends.
    /// </summary>
    public bool WaitForAction { get; set; }

    public AddonManager()
    {
        _addons = new List<Addon> { Monsters, Portals, Elevators, Bot };
    }

    public void Initialize(MatchLevel level)
    {
        _playerMoved = false;
        _calm = false;
        _portals = level.GetComponentsInChildren<Portal>();
        _addons.ForEach(addon => addon.Initialize(this, level));
    }

    /// <summary>
    /// Every frame: the monsters, their rules on time (a rule fires at the level time its Times
    /// gives), and the bot.
    /// </summary>
    public void Update()
    {
        Monsters.Update();
        Monsters.ActivateRulez(null, -1, MonsterRule.RuleType.OnTime);
        Bot.Update();
    }

    public void OnGUI()
    {
        _addons.ForEach(addon => addon.OnGUI());
    }

    /// <summary>
    /// MatchLevel calls this on every assignment of IsFieldDirty.
    /// </summary>
    public void FieldIsDirty()
    {
        _calm = false;
    }

    public void PlayerMove()
    {
        _playerMoved = true;
    }

    /// <summary>
    /// MatchLevel calls this on every frame in which the field is quiet and the level still in
    /// play. After a move, portals and elevators act once the field has settled (an elevator
    /// turning marks the field dirty again, and the new settle does not turn it twice). The bot
    /// is asked on every quiet frame, as it paces its own moves.
    /// </summary>
    public void FieldCalmDown()
    {
        if (!_calm)
        {
            _calm = true;
            if (_playerMoved)
            {
                _playerMoved = false;
                Portals.FieldCalmDown();
                Elevators.FieldCalmDown();
            }
        }

        Bot.FieldCalmDown();
    }

    public void LevelFinish()
    {
        _addons.ForEach(addon => addon.LevelFinish());
    }

    /// <summary>
    /// None of the add-ons forbids a combination, so every one the level finds stands.
    /// </summary>
    public bool CombinationIsPossible(List<MatchCell> cells)
    {
        return true;
    }

    /// <summary>
    /// None of the add-ons forbids a swap, so the level's own rules decide alone.
    /// </summary>
    public bool CheckMove(MatchCell source, MatchCell destination)
    {
        return true;
    }

    /// <summary>
    /// The cell a piece falls from: through a portal when the cell is a portal exit.
    /// </summary>
    public MatchCell GetNeighbor(MatchCell cell, int dir)
    {
        return Portals.GetNeighbor(cell, dir);
    }

    /// <summary>
    /// True when the fall path crosses a portal; Portals then moves the piece itself.
    /// </summary>
    public bool TryModifyPath(List<MatchCell> path, MatchCell receiver, MatchElement element)
    {
        return Portals.TryModifyPath(path, receiver, element);
    }

    /// <summary>
    /// True when an add-on chooses the element generated in the cell (id, or a negative id for
    /// none): a portal blocks generation in the columns it feeds.
    /// </summary>
    public bool OnGenerateElement(MatchCell cell, out int id)
    {
        id = -1;
        foreach (Portal portal in _portals)
            if (portal.OnGenerateElement(cell, out id))
                return true;
        return false;
    }

    public void CellAftrDestroy(MatchCell cell)
    {
        _addons.ForEach(addon => addon.CellAfterDestroy(cell));
    }

    public void OnDestroyElement(int elementId, MatchCell cell, bool withPause, bool nofidback)
    {
        Monsters.OnDestroyElement(elementId, cell, withPause, nofidback);
    }
}
