/*
 * A value set through the indexer and a list stored with AddOrUpdate both come back correctly
 * typed after the whole data dictionary is written to JSON and read again into a fresh CustomData,
 * the way a saved account would be reloaded.
 */
using System.Collections.Generic;
using LanvaTor.API.Types;
using Newtonsoft.Json;
using Xunit;

namespace LanvaTor.Tests
{
    public class CustomDataTests
    {
        [Fact]
        public void ValuesSurviveTheRoundTripOfASavedAccount()
        {
            var data = new CustomData();
            data["level"] = 3;
            data.AddOrUpdate("home", new List<int> { 1, 2 });

            // The account stores the dictionary as JSON; a plugin reads it back typed.
            var loaded = new CustomData { Data = JsonConvert.DeserializeObject<Dictionary<string, object>>(JsonConvert.SerializeObject(data.Data)) };

            Assert.Equal(3, loaded.FetchCustomData<int>("level"));
            Assert.Equal(new List<int> { 1, 2 }, loaded.FetchCustomData<List<int>>("home"));
            // The stored 3 cannot be read as a list, so the try form returns false instead of
            // throwing.
            Assert.False(loaded.TryFetchCustomData<List<int>>("level", out _));
            // A key that was never set reads as null through the indexer.
            Assert.Null(loaded["missing"]);
        }
    }
}
