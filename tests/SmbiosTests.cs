/*
 * Checks the SMBIOS readers on structures assembled here, field by field in little-endian order,
 * and on the tables that World's WMI data serves. Table writes one structure, Fields collects its
 * formatted area and Blob lays structures end to end; the tests end each blob with EndTable.
 * Smbios.Init sorts the parsed structures into memory devices and errors. SmbiosTables.TryParse
 * keeps the asked types and hands them to MemoryArray, MemoryDevice and MemorySpdTable, whose
 * getters read fields by offset and strings by number.
 */
using HPGraphicsAnalytics.Utils.Smbios;
using HPGraphicsAnalytics.Utils.Smbios.Tables.Memory;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Xunit;

namespace GraphicsAnalytics.Tests
{
    /// <summary>
    /// The SMBIOS readers on raw tables built here by the spec, and on those WMI serves.
    /// </summary>
    public class SmbiosTests
    {
        public SmbiosTests()
        {
            World.Enter();
        }

        /// <summary>
        /// One structure: type, length, handle, the formatted fields after the header, then its
        /// strings and the double NUL.
        /// </summary>
        private static byte[] Table(byte type, ushort handle, byte[] fields, params string[] strings)
        {
            // BinaryWriter writes little-endian, as SMBIOS fields are. The length byte counts the
            // 4-byte header plus the fields, so the 36 field bytes of MemoryDeviceTable give 0x28.
            // Each string ends in NUL and one more NUL closes the set; with no strings the set is
            // two NULs.
            var table = new MemoryStream();
            var writer = new BinaryWriter(table);
            writer.Write(type);
            writer.Write((byte)(4 + fields.Length));
            writer.Write(handle);
            writer.Write(fields);
            foreach (string text in strings)
            {
                writer.Write(Encoding.ASCII.GetBytes(text + "\0"));
            }
            writer.Write(strings.Length == 0 ? new byte[] { 0, 0 } : new byte[] { 0 });
            return table.ToArray();
        }

        /// <summary>
        /// Collects whatever the lambda writes, to serve as the formatted area after the header.
        /// </summary>
        private static byte[] Fields(Action<BinaryWriter> write)
        {
            var fields = new MemoryStream();
            write(new BinaryWriter(fields));
            return fields.ToArray();
        }

        /// <summary>
        /// The handle is 0x40, and the first field, 0x3F, is the handle of MemoryArrayTable. Size
        /// 0x4000 is 16384 MB, type 0x18 is DDR3 and the speed is 1600, as the Init test asserts.
        /// The string numbers are 1 and 2 for the locators, 3 for the maker, 0 for the serial, 7
        /// for the asset tag and 4 for the part number. The last field, configured voltage 1350,
        /// sits at offset 0x26.
        /// </summary>
        private static readonly byte[] MemoryDeviceTable = Table(17, 0x40, Fields(w =>
        {
            w.Write((ushort)0x3F); w.Write((ushort)0xFFFE); w.Write((ushort)72); w.Write((ushort)64);
            w.Write((ushort)0x4000); w.Write((byte)0x09); w.Write((byte)0); w.Write((byte)1); w.Write((byte)2);
            w.Write((byte)0x18); w.Write((ushort)0x0080); w.Write((ushort)1600); w.Write((byte)3); w.Write((byte)0);
            w.Write((byte)7); w.Write((byte)4); w.Write((byte)2); w.Write(0u); w.Write((ushort)1333);
            w.Write((ushort)1350); w.Write((ushort)1500); w.Write((ushort)1350);
        }), "DIMM_A1", "BANK 1", "Kingston", "KVR16N11/8");

        /// <summary>
        /// Error type 6 reads as a single-bit error; then come the vendor syndrome, the two 64-bit
        /// addresses and the 32-bit resolution. With no strings, the structure ends in two NULs.
        /// </summary>
        private static readonly byte[] MemoryErrorTable = Table(33, 0x50, Fields(w =>
        {
            w.Write((byte)6); w.Write((byte)3); w.Write((byte)3); w.Write(0xCAFEu);
            w.Write(0x123456789UL); w.Write(0x80000000UL); w.Write(64u);
        }));

        /// <summary>
        /// Handle 0x3F. Location, use and error correction are 3, 3 and 6, read as motherboard,
        /// system memory and multi-bit ECC. Then come maximum capacity 0x80000000, four devices and
        /// the 64-bit extended capacity.
        /// </summary>
        private static readonly byte[] MemoryArrayTable = Table(16, 0x3F, Fields(w =>
        {
            w.Write((byte)3); w.Write((byte)3); w.Write((byte)6); w.Write(0x80000000u);
            w.Write((ushort)0xFFFE); w.Write((ushort)4); w.Write(0x40000000000UL);
        }));

        /// <summary>
        /// Type 127 with no fields has length 4 and ends in two NULs.
        /// </summary>
        private static readonly byte[] EndTable = Table(127, 0xFFFF, new byte[0]);

        private static byte[] Blob(params byte[][] tables)
        {
            // Structures are laid end to end, in the order given.
            return tables.SelectMany(t => t).ToArray();
        }

        [Fact]
        public void InitGivesMemoryDevicesAndErrorsFromTheirTables()
        {
            var smbios = new Smbios();
            // Of the four structures, only the type 17 and type 33 ones appear in these lists, one
            // each.
            smbios.Init(Blob(MemoryArrayTable, MemoryDeviceTable, MemoryErrorTable, EndTable));

            var device = Assert.Single(smbios.Memory.MemoryDevices);
            // The handle is the structure's own 0x40, not the 0x3F array handle in its first
            // field.
            Assert.Equal(0x40, device.GetMemoryTableHandle());
            Assert.Equal(64, device.GetDataWidth());
            // 0x4000 MB shifted left by 20 gives the size in bytes.
            Assert.Equal(16384UL << 20, device.GetSize());
            Assert.Equal(IMemoryDevice.MEMORY_TYPE.DDR3, device.GetMemoryType());
            Assert.Equal(1600, device.GetMemorySpeed());
            Assert.Equal("DIMM_A1", device.GetDeviceLocator());
            Assert.Equal("Kingston", device.GetMemoryManufactuer());
            Assert.Equal("KVR16N11/8", device.GetMemoryPartNumber());

            var error = Assert.Single(smbios.Memory.MemoryErrors);
            Assert.Equal(IMemoryError.MEMORY_ERROR_TYPE.SINGLE_BIT_ERROR, error.GetMemoryErrorType());
            Assert.Equal(0xCAFEu, error.GetVendorSyndrome());
            Assert.Equal(0x123456789UL, error.GetMemoryArrayErrorAddress());
            Assert.Equal(0x80000000UL, error.GetDeviceErrorAddress());
            Assert.Equal(64u, error.GetErrorResolution());
        }

        [Fact]
        public void GetMemoryDeviceReadsTheTablesWmiServes()
        {
            // Reads the tables that World's WMI data serves rather than a built blob.
            var device = Smbios.GetMemoryDevice(0);

            Assert.Equal("4ATF51264HZ-2G3", device.GetMemoryPartNumber());
            Assert.Equal(2133, device.GetMemorySpeed());
        }

        [Fact]
        public void MemoryArrayReadsAType16Table()
        {
            var tables = new SmbiosTables();
            // Called without a type list, TryParse still keeps the type 16 structure.
            tables.TryParse(Blob(MemoryArrayTable, EndTable));
            var array = new MemoryArray(tables.GetSmbiosTablesByType(16).Single());

            Assert.Equal(IMemoryArray.PHYSICAL_MEMORY_ARRAY_LOCATION.MOTHERBOARD, array.GetPhysicalMemoryArrayLocation());
            Assert.Equal(IMemoryArray.PHYSICAL_MEMORY_ARRAY_USAGE.SYSTEM_MEMORY, array.GetPhysicalMemoryArrayUsage());
            Assert.Equal(IMemoryArray.PHYSICAL_MEMORY_ARRAY_ERROR_CORRECTION_TYPE.MULTI_BIT_ECC, array.GetPhysicalMemoryArrayErrorCorrectionCode());
            Assert.Equal(0x80000000u, array.GetPhysicalMemoryMaximumCapacity());
            Assert.Equal(4, array.GetPhysicalMemoryArrayMemoryDevicesCount());
            Assert.Equal(0x40000000000UL, array.GetPhysicalMemoryArrayExtendedMaximumCapacity());
        }

        [Fact]
        public void SpdTableGivesItsDataBlocksByStartingOffset()
        {
            // Each block: 16-bit SPD starting offset, 8-bit length, the bytes; an empty header
            // closes the table.
            var spd = Table(235, 0x60, Fields(w =>
            {
                // The first field is the memory device handle, 0x40, the same handle
                // MemoryDeviceTable carries.
                w.Write((ushort)0x40);
                w.Write((ushort)0); w.Write((byte)4); w.Write(new byte[] { 0x92, 0x10, 0x0C, 0x02 });
                w.Write((ushort)0x80); w.Write((byte)2); w.Write(new byte[] { 0xAA, 0xBB });
                w.Write((ushort)0); w.Write((byte)0);
            }));
            var tables = new SmbiosTables();
            tables.TryParse(Blob(spd, EndTable));
            var table = new MemorySpdTable(tables.GetSmbiosTablesByType(235).Single());

            Assert.Equal(0x40, table.GetMemoryDeviceHandle());
            // Starting offsets come back in table order.
            Assert.Equal(new List<int> { 0, 0x80 }, table.GetSpdDataBlockStartingOffsets());
            Assert.Equal(new byte[] { 0x92, 0x10, 0x0C, 0x02 }, table.GetSpdDataByStartingOffset(0));
            Assert.Equal(new byte[] { 0xAA, 0xBB }, table.GetSpdDataByStartingOffset(0x80));
            // 0x10 starts no block, and the lookup is by exact starting offset, so it gives null.
            Assert.Null(table.GetSpdDataByStartingOffset(0x10));
        }

        [Fact]
        public void EmptyDataOrNoneOfTheAskedTypesEndsInSmbiosException()
        {
            // Empty input fails while parsing, with its own code; input that parses but holds none
            // of the asked types fails with EMPTY_TABLES.
            var empty = Assert.Throws<SmbiosException>(() => new Smbios().Init(new byte[0]));
            Assert.Equal(SmbiosStatus.INITIALIZE_TABLES_ERROR_CODE, empty.ErrorCode);
            Assert.Equal("Unable to initialize the smbios tables", empty.Message);

            var none = Assert.Throws<SmbiosException>(() => new Smbios().Init(Blob(MemoryArrayTable, EndTable), new List<int> { 17 }));
            Assert.Equal(SmbiosStatus.EMPTY_TABLES, none.ErrorCode);
            Assert.Equal("Unable to find smbios data", none.Message);
        }

        [Fact]
        public void ParserWalksEveryStructureAndKeepsTheAskedTypes()
        {
            var tables = new SmbiosTables();
            // Types 16 and 33 are walked past but dropped; the kept ones stay in blob order.
            tables.TryParse(Blob(MemoryArrayTable, MemoryDeviceTable, MemoryErrorTable, EndTable), new List<int> { 17, 127 });

            Assert.Equal(new[] { 17, 127 }, tables.SmbiosDataTables.Select(t => t.GetTableType()));
            var device = tables.SmbiosDataTables[0];
            Assert.Equal(0x28, device.GetLength());
            Assert.Equal(new[] { "DIMM_A1", "BANK 1", "Kingston", "KVR16N11/8" }, device.GetTextStrings());
            // The end structure's two NULs give no strings, not one empty string.
            Assert.Empty(tables.SmbiosDataTables[1].GetTextStrings());
        }

        [Fact]
        public void StringFieldsAreEmptyForNumberZeroOrPastTheLast()
        {
            var tables = new SmbiosTables();
            tables.TryParse(Blob(MemoryDeviceTable, EndTable));
            var device = new MemoryDevice(tables.GetSmbiosTablesByType(17).Single());

            // The serial number's string number is 0 and the asset tag's is past the four strings.
            Assert.Equal(string.Empty, device.GetMemorySerialNumber());
            Assert.Equal(string.Empty, device.GetMemoryAssetTag());
            Assert.Equal("KVR16N11/8", device.GetMemoryPartNumber());
        }

        [Fact]
        public void FieldsPastTheFormattedLengthThrowOutOfBounds()
        {
            var tables = new SmbiosTables();
            tables.TryParse(Blob(MemoryDeviceTable, EndTable));
            var table = tables.GetSmbiosTablesByType(17).Single();

            // 0x26 plus two bytes reaches the length 0x28 exactly. Reading at 0x27 would run one
            // byte past it, and 9 bytes from 0x20 would end at 0x29.
            Assert.Equal(1350, table.GetFieldU16(0x26));
            var error = Assert.Throws<SmbiosException>(() => table.GetFieldU16(0x27));
            Assert.Equal(SmbiosStatus.OFFSET_OUT_OF_BOUNDS, error.ErrorCode);
            Assert.Throws<SmbiosException>(() => table.GetFieldBytes(0x20, 9));
        }
    }
}
