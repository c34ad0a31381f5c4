// Farfalla is the game's second name for the Zenrevik helpers: files that import only Farfalla use
// RandomHelper, Directions, IntPair and IntPairS unqualified, and hand these values to files that
// import Zenrevik, so both must name the same types. C# has no way to put a type into a second
// namespace, so these aliases make the names reach Zenrevik's types from every file; an alias is
// found before a type that a `using` imports, so files importing Zenrevik see no ambiguity either.
// Farfalla.TimeBomb, which is also named with its namespace, is in TimeBomb.cs beside this file,
// and Farfalla's items.Any() random pick in RandomExtensions.cs.
global using RandomHelper = Zenrevik.RandomHelper;
global using Directions = Zenrevik.Directions;
global using IntPair = Zenrevik.IntPair;
global using IntPairS = Zenrevik.IntPairS;
