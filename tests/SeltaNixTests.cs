using SeltaNix;
using Xunit;

public class SeltaNixTests
{
    [Fact]
    public void ChunksOfOneClientAreJoinedInOrderAndForgottenOnceTaken()
    {
        var holder = new SeltaNixChunksHolder();
        holder.AddChunk(7, "hel", 11);
        holder.AddChunk(8, "other", 5);
        holder.AddChunk(7, "lo wo", 11);
        holder.AddChunk(7, "rld", 11);

        string buffer;
        Assert.True(holder.GetBufferAndRemove(7, out buffer));
        Assert.Equal("hello world", buffer);
        Assert.False(holder.GetBufferAndRemove(7, out buffer));
        Assert.Equal("", buffer);
        Assert.True(holder.GetBufferAndRemove(8, out buffer));
        Assert.Equal("other", buffer);
    }
}
