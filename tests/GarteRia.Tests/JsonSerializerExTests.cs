/*
 * Checks that JsonSerializerEx writes WsdConstraints with members in name order, nulls kept and
 * dates in the \/Date(ms)\/ form, that both FromJson overloads read it back, and that truncated
 * JSON throws SerializationException.
 */
using System;
using System.Runtime.Serialization;
using GarteRia.Drm.Pub;
using GarteRia.Toolbox.Serialization.Json.DataContractExtensions;
using Xunit;

namespace GarteRia.Tests
{
    public class JsonSerializerExTests
    {
        [Fact]
        public void ConstraintsRoundTripAndMalformedJsonThrows()
        {
            var start = new DateTime(2023, 11, 14, 22, 13, 20, DateTimeKind.Utc);
            var json = JsonSerializerEx.ToJson(new WsdConstraints
            {
                Term = new WsdConstraints.WsdTerm { StartDateOrNull = start }
            });
            Assert.Equal("{\"Term\":{\"EndDateOrNull\":null,\"StartDateOrNull\":\"\\/Date(1700000000000)\\/\"}}", json);

            foreach (var back in new[] {
                (WsdConstraints)JsonSerializerEx.FromJson<WsdConstraints>(json),
                (WsdConstraints)JsonSerializerEx.FromJson(typeof(WsdConstraints), json) })
            {
                // The read-back date is compared after ToUniversalTime because it need not come
                // back with Utc kind like the start value.
                Assert.Equal(start, back.Term.StartDateOrNull.Value.ToUniversalTime());
                Assert.Null(back.Term.EndDateOrNull);
            }

            Assert.Throws<SerializationException>(() => JsonSerializerEx.FromJson<WsdConstraints>("{\"Term\":"));
        }
    }
}
