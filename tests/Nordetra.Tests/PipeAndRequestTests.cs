/*
 * Checks four pieces of client plumbing: a message sent by a pipe client reaches the pipe server's
 * MessageReceived handler, connecting fails when no server listens, deserializing a token reply
 * fills AuthenticationToken's static members until reset clears them, and
 * CommandHelper.GetDataString builds a paste request.
 */
using System;
using System.Threading;
using Newtonsoft.Json;
using Nordetra.Helpers;
using Nordetra.NmPipeRpc;
using Nordetra.Services;
using Xunit;

namespace Nordetra.Tests
{
    public class PipeAndRequestTests
    {
        [Fact]
        public void ThePrinterMessageReachesTheRunningClientThroughItsPipe()
        {
            // A fresh GUID in the name keeps this server from meeting a pipe left by another run.
            var pipeName = @"\\.\pipe\veltevikNamedPipeNew" + Guid.NewGuid().ToString("N");
            var received = new ManualResetEventSlim();
            string message = null;
            var server = new NmPipeServer { PipeName = pipeName };
            // The handler runs off the test thread, so it stores the text before Set, and Wait
            // only returns after message is written.
            server.MessageReceived += (client, text) => { message = text; received.Set(); };
            server.Start();
            try
            {
                var pipeClient = new NmPipeClient { PipeName = pipeName };
                Assert.True(pipeClient.Connect());
                pipeClient.SendMessage("/tmp/spool.prn|Invoice 7");
                // The ten-second bound turns a lost message into a failure instead of a hung test.
                Assert.True(received.Wait(TimeSpan.FromSeconds(10)));
                Assert.Equal("/tmp/spool.prn|Invoice 7", message);
            }
            finally
            {
                // Stopping in finally keeps a failed assertion from leaving the server listening.
                server.Stop();
            }
            Assert.False(server.Running);
        }

        [Fact]
        public void ConnectingWithoutAServerFails()
        {
            var pipeClient = new NmPipeClient { PipeName = @"\\.\pipe\none" + Guid.NewGuid().ToString("N") };
            Assert.False(pipeClient.Connect());
        }

        [Fact]
        public void TheTokenReplyFillsTheSessionAndResetClearsIt()
        {
            JsonConvert.DeserializeObject<AuthenticationToken>(
                "{\"access_token\":\"abc\",\"token_type\":\"bearer\",\"userName\":\"anna\",\"usage\":\"Normal\"}");
            Assert.Equal("abc", AuthenticationToken.AccessToken);
            Assert.Equal("anna", AuthenticationToken.Username);
            // The token lives in static members, so without reset it would leak into later tests.
            AuthenticationToken.reset();
            Assert.Null(AuthenticationToken.AccessToken);
        }

        [Fact]
        public void APasteRequestNamesTheTargetFolderFirst()
        {
            // The folder id 12 and three tabs come before the payload; a payload of just Copy,
            // with no items, gives an empty string.
            Assert.Equal("12\t\t\tCopy\t\t\tFile\t5\t\tFile\t7", CommandHelper.GetDataString(12, "Copy\t\t\tFile\t5\t\tFile\t7"));
            Assert.Equal("", CommandHelper.GetDataString(12, "Copy"));
        }
    }
}
