/*
 * Checks that a value of each supported kind comes back unchanged after three steps: ToHubData
 * wraps it, the HubMessage holding it passes through protobuf bytes, and ExtractValue unwraps it.
 * It also checks that a HubResponse gives up its content only when its status is Success. The
 * static constructor sets up Utils with a null logger before the first test runs.
 */
using EvviNo.Hub.HubApi.Hmac;
using EvviNo.Hub.Sdk.ClientPlatform.Api;
using EvviNo.Hub.Sdk.ClientPlatform.CommonUtilities;
using Google.Protobuf;
using Microsoft.Extensions.Logging.Abstractions;
using System.Collections.Generic;
using Xunit;

namespace TunnelClient.Tests
{
    public class HubDataTests
    {
        /// <summary>
        /// A static constructor runs once, before the class is first used, so Utils is ready ahead
        /// of every conversion below.
        /// </summary>
        static HubDataTests()
        {
            Utils.Initialize(NullLogger.Instance, null);
        }

        [Fact]
        public void HubMessageContentOfEachKindConvertsBack()
        {
            // Each line checks the value and also the oneof case the wire form chose, so a value
            // that lands in the wrong case fails even if it converts back. long.MinValue and
            // ulong.MaxValue cover the ends of the signed and unsigned ranges.
            Assert.Equal("text", RoundTrip("text", HubData.ValueOneofCase.StringValue));
            Assert.Equal(-42, RoundTrip(-42, HubData.ValueOneofCase.Int32Value));
            Assert.Equal(long.MinValue, RoundTrip(long.MinValue, HubData.ValueOneofCase.Int64Value));
            Assert.Equal(42u, RoundTrip(42u, HubData.ValueOneofCase.Uint32Value));
            Assert.Equal(ulong.MaxValue, RoundTrip(ulong.MaxValue, HubData.ValueOneofCase.Uint64Value));
            Assert.Equal(1.5f, RoundTrip(1.5f, HubData.ValueOneofCase.FloatValue));
            Assert.Equal(-2.25, RoundTrip(-2.25, HubData.ValueOneofCase.DoubleValue));
            Assert.True(RoundTrip(true, HubData.ValueOneofCase.BoolValue));
            var request = new HmacRequest { RequestorAppId = "TunnelClient" };
            Assert.Equal(request, RoundTrip(request, HubData.ValueOneofCase.MessageValue));
            // The lists are compared in order, so 3, 1, 2 must come back in that order and not
            // sorted.
            Assert.Equal(new List<int> { 3, 1, 2 }, RoundTrip(new List<int> { 3, 1, 2 }, HubData.ValueOneofCase.ListValue));
            var map = new Dictionary<string, string> { ["a"] = "1", ["b"] = "2" };
            // xUnit compares the two maps by key and value, not by the order of their entries.
            Assert.Equal(map, RoundTrip(map, HubData.ValueOneofCase.MapValue));
        }

        [Fact]
        public void ResponseContentIsReadOnlyFromACompleteResponse()
        {
            var content = new HmacResponse { StatusCode = HmacResponseStatusCode.HmacSuccess, Token = "token" }.ToHubData();

            // Only the Success status yields the content; Error and StreamData give null even with
            // the same content attached.
            Assert.Equal("token", new HubResponse { Status = MessageStatus.Success, Content = content }.ExtractValue<HmacResponse>().Token);
            Assert.Null(new HubResponse { Status = MessageStatus.Error, Content = content }.ExtractValue<HmacResponse>());
            Assert.Null(new HubResponse { Status = MessageStatus.StreamData, Content = content }.ExtractValue<HmacResponse>());
        }

        private static T RoundTrip<T>(T value, HubData.ValueOneofCase kind)
        {
            // Writing the message to bytes and parsing it back makes each check cover the protobuf
            // wire form and not only the object in memory.
            var sent = new HubMessage { Name = "RequestHmac", Content = value.ToHubData() };
            var received = HubMessage.Parser.ParseFrom(sent.ToByteArray());
            Assert.Equal(kind, received.Content.ValueCase);
            return received.Content.ExtractValue<T>();
        }
    }
}
