namespace Farfalla
{
    /// <summary>
    /// Farfalla is the game's second name for the Zenrevik helpers. This is Zenrevik.TimeBomb under
    /// the name Farfalla.TimeBomb: Create and OnComplete are Zenrevik's, and Create returns a
    /// Zenrevik.TimeBomb. Nothing makes one of this type.
    /// </summary>
    public sealed class TimeBomb : Zenrevik.TimeBomb
    {
    }
}
