using System;

/// <summary>
/// The weights BotAI scores cells with. TimeTable1..4 serve the four phases of a level (start,
/// quarter, middle game, end game): index 0 scales destination cells, 1 virus cells, 2 blocker
/// cells, and 3 is the bonus for a line of five. Top and Bottom are the bonuses for the upper and
/// lower half of the board, by strategy (Destination; Panda and Puncake; the others). The defaults
/// weigh every counted feature 1 and take the distances and phase lengths of BotAI's examples.
/// </summary>
[Serializable]
public class BotSettings
{
    public float[] TimeTable1 = { 1f, 1f, 1f, 1f };
    public float[] TimeTable2 = { 1f, 1f, 1f, 1f };
    public float[] TimeTable3 = { 1f, 1f, 1f, 1f };
    public float[] TimeTable4 = { 1f, 1f, 1f, 1f };
    public float[] Top = { 0f, 0f, 0f };
    public float[] Bottom = { 0f, 0f, 0f };

    public float ClosedBlocker = 1f;
    public float ClosedDst = 1f;
    public float ClosedVirus = 1f;
    public float ClosedEmpty = 1f;
    public float ClosedK = 1f;

    public float DistanceMax = 10f;
    public float DistanceDec = 1f;
    public float UnderDst = 10f;
    public float UnderDstSpawn = 1f;

    public float MaxVerticalFactors = 10f;
    public float MinHorizontalFactors = 0f;
    public float HorizontalIncriment = 1f;
    public float VerticalDecriment = 1f;

    public float Element = 1f;
    public float ElementBlock = 1f;
    public float IceCreame1 = 1f;
    public float IceCreame2 = 1f;
    public float IceCreame3 = 1f;
    public float IceCreame4 = 1f;
    public float Trash1 = 1f;
    public float Trash2 = 1f;
    public float Trash3 = 1f;
    public float Zombi = 1f;
    public float Ice = 1f;
    public float Virus = 1f;

    /// <summary>
    /// The moves of the last phase and of the one before it.
    /// </summary>
    public float Endgame = 5f;
    public float Middlegame = 5f;
}
