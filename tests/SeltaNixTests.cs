/*
 * These tests call SeltaNix helpers directly. A string is split into chunks through a send
 * callback and joined again by SeltaNixChunksHolder. Version and message checks are tried at their
 * limits, and an email send is timed.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using SeltaNix;
using Xunit;

public class SeltaNixTests
{
    [Fact]
    public void AMessageLongerThanTheChunkSizeIsRefused()
    {
        // Exactly MaxChunkSize characters is the largest message accepted.
        Assert.True(SeltaNixCheckers.ValidateMessage(new Message { message = new string('a', SeltaNixConfig.MaxChunkSize) }));
        Assert.False(SeltaNixCheckers.ValidateMessage(new Message { message = new string('a', SeltaNixConfig.MaxChunkSize + 1) }));
    }

    [Fact]
    public void SentChunksAreJoinedBackByTheHolderAndForgottenOnceTaken()
    {
        // Two full chunks plus a 4-character tail, so the sizes expected are MaxChunkSize,
        // MaxChunkSize, 4.
        string data = new string('x', SeltaNixConfig.MaxChunkSize) + new string('y', SeltaNixConfig.MaxChunkSize) + "tail";
        var holder = new SeltaNixChunksHolder();
        var sizes = new List<int>();

        // Channel 3 is handed to each callback call, and the holder files the chunks under it;
        // returning true reports each send as done.
        bool sent = SeltaNixUtilities.SendChunks(data, 3, (EnumRpc type, ref Message msg, int channel) =>
        {
            Assert.True(SeltaNixCheckers.ValidateMessage(msg));
            sizes.Add(msg.message.Length);
            holder.AddChunk(channel, msg.message, msg.Reserved);
            return true;
        });

        string joined;
        Assert.True(sent);
        Assert.Equal(new[] { SeltaNixConfig.MaxChunkSize, SeltaNixConfig.MaxChunkSize, 4 }, sizes);
        Assert.True(holder.GetBufferAndRemove(3, out joined));
        Assert.Equal(data, joined);
        // The second take fails because the first one removed the buffer.
        Assert.False(holder.GetBufferAndRemove(3, out joined));
    }

    [Fact]
    public void ClientsOfTheSameMajorVersionAreSupported()
    {
        Assert.True(SeltaNixCheckers.IsClientVersionSupported(SeltaNixConfig.CurrentVersion + 7));
        // Adding 7 keeps the upper bits while adding 1 << 16 changes them, so the major version
        // lies above the low 16 bits.
        Assert.False(SeltaNixCheckers.IsClientVersionSupported(SeltaNixConfig.CurrentVersion + (1u << 16)));
    }

    [Fact]
    public void TheClientAnswerTakesTheStatusAndTheTransactionFromTheStoreAnswer()
    {
        string answer = SeltaNixUtilities.PrepareClientAnswer("\"TransactionID\":\"1000000123\"",
            "{\"status\":0,\"receipt\":{\"in_app\":[{\"product_id\":\"gems_100\",\"transaction_id\":\"1000000123\"}]}}");

        // Only the status and the matching transaction_id from the receipt are kept.
        Assert.Equal("{ \"status\":0, \"transaction_id\":\"1000000123\"}", answer);
    }

    [Fact]
    public async Task SendEmailFailsFastWhenNoServerAnswersOnThisMachine()
    {
        // Loopback is used so that no mail server answers.
        Environment.SetEnvironmentVariable("SELTANIX_SMTP_SERVER", "127.0.0.1");
        SeltaNixEmailSender.senderEmail = "game@example.com";
        SeltaNixEmailSender.senderPassword = "none";

        Task<bool> send = Task.Run(() => SeltaNixEmailSender.SendEmail("player@example.com", "Hello", "Body"));

        // WhenAny returns the send task only if it ends within 10 seconds.
        Assert.Same(send, await Task.WhenAny(send, Task.Delay(TimeSpan.FromSeconds(10))));
        Assert.False(await send);
    }
}
