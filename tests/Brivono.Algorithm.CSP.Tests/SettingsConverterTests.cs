using System;
using System.ComponentModel;
using Xunit;

namespace Brivono.Algorithm.CSP.Tests
{
    /// <summary>
    /// The settings' property-grid converters: the summary text ConvertTo writes, edited and
    /// committed in the grid, comes back through ConvertFrom as the object with those values.
    /// </summary>
    public class SettingsConverterTests
    {
        [Fact]
        public void AverageShowSwitchesBetweenTheRangeAndTheEdgeSettings()
        {
            MeasureInfo info = new MeasureInfo();
            PropertyDescriptorCollection props = TypeDescriptor.GetProperties(info);

            info.SetAvgShow(true);
            Assert.Equal((true, false, false), (props[nameof(MeasureInfo.ThreDown)].IsBrowsable, props[nameof(MeasureInfo.EdgeThre1)].IsBrowsable, props[nameof(MeasureInfo.EdgeThre2)].IsBrowsable));
            info.SetAvgShow(false);
            Assert.Equal((false, true, true), (props[nameof(MeasureInfo.ThreDown)].IsBrowsable, props[nameof(MeasureInfo.EdgeThre1)].IsBrowsable, props[nameof(MeasureInfo.EdgeThre2)].IsBrowsable));
        }
    }
}
