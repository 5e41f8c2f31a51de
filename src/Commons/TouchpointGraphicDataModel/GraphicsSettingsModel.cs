/*
 * Holds one card's driver, BIOS, multi-GPU, ECC and display state, tied to the card by BusId.
 * DriverReleaseDate and the ECC error counts stay null when unknown; the other value-type fields
 * default to 0 or false.
 */
using System;

namespace IXVEVO.TouchpointAnalyticsClient.Commons.TouchpointGraphicDataModel
{
    /// <summary>
    /// Driver, firmware, multi-GPU, ECC and display settings of a graphics card.
    /// </summary>
    public class GraphicsSettingsModel : GraphicsBaseModel
    {
        public int BusId { get; set; }

        public string DriverVersion { get; set; }

        public DateTime? DriverReleaseDate { get; set; }

        public string BIOSVersion { get; set; }

        public bool NvidiaSLI { get; set; }

        public bool AMDCrossfire { get; set; }

        /// <summary>
        /// As AMD fills it: 0 with no ECC, 1 disabled, 2 enabled, otherwise the raw capability
        /// value.
        /// </summary>
        public int ECCStatus { get; set; }

        public long? ECCSingleBitErrors { get; set; }

        public long? ECCDoubleBitErrors { get; set; }

        public string Status { get; set; }

        public string CurrentResolution { get; set; }

        public int CurrentRefreshRate { get; set; }

        public int ConfigError { get; set; }

        public bool UserConfig { get; set; }
    }
}
