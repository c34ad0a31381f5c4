/*
 * Values are written with the GeneratedNetworkCode writers into one NetworkWriter, then read back
 * in the same order through a NetworkReader built over it. Each test checks that every writer
 * variant gives the layout the single reader expects, and a trailing null value checks the empty
 * case.
 */
using System;
using Unity;
using UnityEngine.Networking;
using Xunit;

/// <summary>
/// GeneratedNetworkCode's writers and readers: an array is a UInt16 count and its elements; null goes
/// out as an empty array; a TimeSpan takes no bytes and is read as zero.
/// </summary>
public class NetworkCodeTests
{
    [Fact]
    public void StringArraysFromEveryWriterAreReadBack()
    {
        // An empty string and a non-ASCII string are included so both must survive each writer.
        var words = new[] { "fairy", "", "гном" };
        var writer = new NetworkWriter();
        GeneratedNetworkCode._WriteArrayString_None(writer, words);
        GeneratedNetworkCode.WriteStringArraySecond(writer, words);
        GeneratedNetworkCode.WriteStringArrayThird(writer, words);
        GeneratedNetworkCode.WriteStringArrayFourth(writer, words);
        // Written last so that the final read below sees it.
        GeneratedNetworkCode._WriteArrayString_None(writer, null);

        var reader = new NetworkReader(writer);
        // Four writes and four reads: if any writer's output were longer or shorter, the later
        // reads would misalign and fail.
        for (int i = 0; i < 4; i++) Assert.Equal(words, GeneratedNetworkCode._ReadArrayString_None(reader));
        Assert.Empty(GeneratedNetworkCode._ReadArrayString_None(reader));
    }

    [Fact]
    public void IntArraysFromEveryWriterAreReadBackWithTheirSigns()
    {
        // Zero, a negative and both int extremes check that sign and full range survive each
        // writer.
        var numbers = new[] { 0, 300, -1, int.MinValue, int.MaxValue };
        var writer = new NetworkWriter();
        GeneratedNetworkCode._WriteArrayInt32_None(writer, numbers);
        GeneratedNetworkCode.WriteInt32ArraySecond(writer, numbers);
        GeneratedNetworkCode.WriteInt32ArrayThird(writer, numbers);
        GeneratedNetworkCode._WriteArrayInt32_None(writer, null);

        var reader = new NetworkReader(writer);
        for (int i = 0; i < 3; i++) Assert.Equal(numbers, GeneratedNetworkCode._ReadArrayInt32_None(reader));
        Assert.Empty(GeneratedNetworkCode._ReadArrayInt32_None(reader));
    }

    [Fact]
    public void ATimeSpanTakesNoBytesAndIsReadAsZero()
    {
        var writer = new NetworkWriter();
        GeneratedNetworkCode._WriteTimeSpan_None(writer, TimeSpan.FromMinutes(30));
        // Written after the TimeSpan, so reading it intact shows the TimeSpan read took no bytes.
        writer.Write("next");

        var reader = new NetworkReader(writer);
        Assert.Equal(TimeSpan.Zero, GeneratedNetworkCode._ReadTimeSpan_None(reader));
        Assert.Equal("next", reader.ReadString());
    }
}
