// NWConverter, NWGetter's colours and NWView's sections: the parts of the Navisworks plug-in that run without WPF.
using System;
using System.Collections.Generic;
using System.Numerics;
using Autodesk.Navisworks.Api;
using Autodesk.Navisworks.Api.ComApi;
using Cyritor.Shared;
using DalnoLor.Utils;
using Xunit;

namespace Cyritor.Tests
{
    public class NavisworksTests
    {
        /// <summary>
        /// GetNWColor parses a '#RRGGBB' string, and GetEvsazoColorFromNWColor formats it back in
        /// upper case. Without an alpha pair, the opacity passed by ref stays null.
        /// </summary>
        [Theory]
        [InlineData("#000000")]
        [InlineData("#FF8000")]
        [InlineData("#12ABEF")]
        public void ColourStringRoundTrips(string colour)
        {
            double? opacity = null;
            var nwColour = NWGetter.GetNWColor(colour, ref opacity);

            Assert.Equal(colour, NWConverter.GetEvsazoColorFromNWColor(nwColour));
            Assert.Null(opacity);
        }

        /// <summary>
        /// An eighth hex pair becomes a transparency percentage in opacity and is dropped from the
        /// colour. FF gives 0, 00 gives 100, and 80 gives 100 - 128 / 255 * 100 ≈ 49.8, compared to
        /// one decimal place. Lower-case hex comes back upper-case.
        /// </summary>
        [Theory]
        [InlineData("#12ABEFFF", 0)]
        [InlineData("#12ABEF80", 49.8)]
        [InlineData("#12abef00", 100)]
        public void OpacityByteGivesTransparencyAndLeavesColour(string colour, double transparency)
        {
            double? opacity = null;
            var nwColour = NWGetter.GetNWColor(colour, ref opacity);

            Assert.Equal("#12ABEF", NWConverter.GetEvsazoColorFromNWColor(nwColour));
            Assert.Equal(transparency, opacity.Value, 1);
        }

        [Fact]
        public void UnitsAndVectorsConvertBothWays()
        {
            // GetUnits also sets the unit that FromInternal, ToInternal and GetNWPoint scale by,
            // so it must run first. In millimetres, 1500 internal units are 1.5 metres, and the
            // point (1, -2, 0.25) m becomes (1000, -2000, 250).
            Assert.Equal(Units.Millimeters, NWConverter.GetUnits(new Document() { Units = Units.Millimeters }));
            Assert.Equal(1.5, NWConverter.FromInternal(1500), 9);
            Assert.Equal(1500, NWConverter.ToInternal(1.5), 9);
            var point = NWConverter.GetNWPoint(new VectorD3(1, -2, 0.25));
            Assert.Equal((1000, -2000, 250), (point.X, point.Y, point.Z));

            // The return value is ignored; the call switches the scale to feet, after which one
            // internal unit is 0.3048 m.
            NWConverter.GetUnits(new Document() { Units = Units.Feet });
            Assert.Equal(0.3048, NWConverter.FromInternal(1), 9);

            // The vector (0, 3, -4) has length 5, so normalising gives exactly (0, 0.6, -0.8)
            // after the round trip through the Navisworks vector type.
            var direction = NWConverter.GetVector(NWConverter.GetNWVector(new Vector3(0, 3, -4)).Normalize());
            Assert.Equal(new Vector3(0, 0.6f, -0.8f), direction);
            Assert.Equal(180, NWConverter.Rad2Deg(Math.PI), 9);
        }

        [Fact]
        public void ShowingAViewpointReplacesTheSectionsOfTheLastOne()
        {
            var doc = new Document();
            Application.SetActiveDocument(doc);
            var viewpoint = new Cyritor.Models.Viewpoint()
            {
                CameraDirection = new Vector3(0, 1, 0),
                CameraUpVector = new Vector3(0, 0, 1),
                Sections = new List<SectionDto>() { new SectionDto() { Normal = new Vector3(0, 0, 1), Location = new VectorD3(0, 0, 2) } }
            };

            // Showing the same viewpoint twice must leave a single clipping plane, so each call
            // replaces the previous viewpoint's planes instead of adding to them.
            NWView.ShowViewpoint(doc, viewpoint);
            NWView.ShowViewpoint(doc, viewpoint);

            Assert.Single(ComApiBridge.State.CurrentView.ClippingPlanes());
        }
    }
}
