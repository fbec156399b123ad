/*
 * Checks the Helper conversions for byte sizes, time rounding, storage units, loose bool parsing
 * and inner exception messages.
 */
using System;
using SybeFen.Functions;
using SybeFen.Functions.Enums;
using Xunit;

namespace SybeFen.Tests
{
    public class HelperTests
    {
        [Fact]
        public void Conversions()
        {
            // 1536 bytes is 1.5 × 1024, so this is shown as 1.5 KB. Replace turns a culture's
            // decimal comma into a point.
            Assert.Equal("1.5 KB", 1536L.FormatBytes().Replace(',', '.'));
            Assert.Equal(new DateTime(2024, 1, 2, 3, 4, 5), new DateTime(2024, 1, 2, 3, 4, 5).AddMilliseconds(987).RoundMilliSecond());
            Assert.Equal(5368709120d, Helper.ConvertStorageToBytes(5, StorageUnit.GigaByte, false));
            // With true the conversion runs from bytes to the unit: 2684354560 / 1073741824 = 2.5
            // GB. With false it runs the other way: 5 × 1073741824 = 5368709120.
            Assert.Equal(2.5d, Helper.ConvertStorageToBytes(2684354560, StorageUnit.GigaByte, true));
            Assert.True(((object)true).TryParseBool(out var value) && value);
            Assert.False(((object)null).TryParseBool(out _));
            Assert.Equal("inner", Helper.GetExceptionInner(new Exception("outer", new InvalidOperationException("inner"))));
        }
    }
}
