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
        /// <summary>The context a property grid row hands its converter: owner and property.</summary>
        private class GridRow : ITypeDescriptorContext
        {
            public object Instance { get; set; }
            public PropertyDescriptor PropertyDescriptor { get; set; }
            public IContainer Container => null;
            public object GetService(Type serviceType) => null;
            public bool OnComponentChanging() => true;
            public void OnComponentChanged() { }
        }

        [Fact]
        public void EditedLanTextSetsNameAndPasswordAndKeepsTheAddress()
        {
            AppCfgInfo cfg = new AppCfgInfo();
            cfg.lanPort.Address = "127.0.0.1";
            GridRow row = new GridRow { Instance = cfg, PropertyDescriptor = TypeDescriptor.GetProperties(cfg)[nameof(AppCfgInfo.lanPort)] };

            LanInfo lan = (LanInfo)row.PropertyDescriptor.Converter.ConvertFromString(row, "主机用户名:operator,主机密码:secret");

            Assert.Equal(("operator", "secret", "127.0.0.1"), (lan.AccountName, lan.PassWord, lan.Address));
        }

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
