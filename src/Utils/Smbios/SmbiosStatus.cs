/*
 * Error codes for SMBIOS failures: setup, null table, out-of-range offset, empty tables.
 */
namespace HPGraphicsAnalytics.Utils.Smbios {
  public enum SmbiosStatus {
    GENERAL_ERROR_CODE = 0, 
    INITIALIZE_TABLES_ERROR_CODE = 1, 
    TABLE_NULL_REFERENCE = 2, 
    OFFSET_OUT_OF_BOUNDS = 3,
    EMPTY_TABLES = 4
  }
}
