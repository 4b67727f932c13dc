using System.Runtime.InteropServices;

/// <summary>
/// Layout of the 256-word (512-byte) ATA IDENTIFY DEVICE block. Pack = 1 keeps each field at its
/// word offset, so reordering, adding or resizing any field shifts everything after it.
/// </summary>
[StructLayout(LayoutKind.Sequential, Pack = 1)]
internal struct HdDriveId
{
    public ushort config; /* lots of obsolete bit flags */
    public ushort cyls; /* "physical" cyls */
    public ushort reserved2; /* reserved (word 2) */
    public ushort heads; /* "physical" heads */
    public ushort track_bytes; /* unformatted bytes per track */
    public ushort sector_bytes; /* unformatted bytes per sector */
    public ushort sectors; /* "physical" sectors per track */
    public ushort vendor0; /* vendor unique */
    public ushort vendor1; /* vendor unique */
    public ushort vendor2; /* vendor unique */
    /// <summary>
    /// 20 single-byte characters in words 10 to 19. ATA stores two characters per word with their
    /// bytes swapped, so "ABCD" reads as "BADC", padded with spaces.
    /// </summary>
    [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 20)]
    public string serial_no; /* 0 = not_specified */
    public ushort buf_type;
    public ushort buf_size; /* 32kB == 0 */
    public ushort ecc_bytes; /* for r/w long cmds; 0 = not_specified */
    /// <summary>
    /// 8 characters in words 23 to 26, with the same byte-swapped order.
    /// </summary>
    [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 8)]
    public string fw_rev; /* 0 = not_specified */
    /// <summary>
    /// 40 characters in words 27 to 46, with the same byte-swapped order.
    /// </summary>
    [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 40)]
    public string model; /* 0 = not_specified */
    /// <summary>
    /// Two bytes share one word. On little-endian the first declared byte is bits 7:0, so
    /// max_multsect is the low byte of word 47.
    /// </summary>
    public byte max_multsect; /* 0=not_implemented; 1=NO multiple; 0x80|N [1..16]*/
    public byte vendor3; /* vendor unique */
    public ushort dword_io; /* 0=not_implemented; 1=implemented */
    public byte vendor4; /* vendor unique */
    /// <summary>
    /// Bits 8 and 9 of word 49 are bits 0 and 1 of this byte, so 0x01 is DMA and 0x02 is LBA.
    /// </summary>
    public byte capability; /* (upper byte of word 49) */
                            /* 0,1: obsolete/reserved
                             * 2: iordy used
                             * 3: iordy supported
                             * 
                             * 8: dma supported
                             * 9: lba supported
                             *
                             * There are more, but we only check what we need
                             */
    public ushort reserved50; /* reserved (word 50) */
    public byte vendor5; /* vendor unique */
    public byte tPIO; /* 0=slow, 1=medium, 2=fast */
    public byte vendor6; /* vendor unique */
    public byte tDMA; /* 0=slow, 1=medium, 2=fast */
    public ushort field_valid; /* (word 53); 
                   * 0 = legacy geometry, 
                   * 1 = info valid in upper half of word, 
                   * 2/3 = EIDE (work in progress by ATA3), 
                   * >3 = unused
                   */
    public ushort cur_cyls; /* logical cylinders */
    public ushort cur_heads; /* logical heads */
    public ushort cur_sectors; /* logical sectors per track */
    /// <summary>
    /// Full value is cur_capacity0 + (cur_capacity1 &lt;&lt; 16). For example, 0x0010 and 0x0001
    /// give 65552 sectors.
    /// </summary>
    public ushort cur_capacity0; /* logical total sectors on drive */
    public ushort cur_capacity1; /* 2 words, misaligned int */
    public byte multsect; /* current multiple sector count */
    public byte multsect_valid; /* when (bit0==1) multsect is ok */
    /// <summary>
    /// Words 60 to 61, read as one little-endian uint: the 28-bit LBA sector count, at most
    /// 0x0FFFFFFF sectors (about 128 GiB at 512 bytes each).
    /// </summary>
    public uint lba_capacity; /* command/total sectors on LBA drive */
    public ushort dma_1word; /* single-word dma info */
    public ushort dma_mword; /* multiple-word dma info */
    public ushort eide_pio_modes; /* EIDE: bits 8->0 set if supported */
    public ushort eide_dma_min; /* EIDE: "cycle time" in ns*/
    public ushort eide_dma_time; /* EIDE: "recommended cycle time" in ns*/
    public ushort eide_pio; /* EIDE: "minimum cycle time" w/o iordy */
    public ushort eide_pio_iordy; /* EIDE: "minimum cycle time" with iordy */
    [MarshalAs(UnmanagedType.ByValArray, SizeConst = 2)]
    public ushort[] words69_70; /* reserved words 69-70 */
    [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)] /* reserved words 71-74 for IDENTIFY PACKET DEVICE command */
    public ushort[] words71_74;
    public ushort queue_depth; /* (word 75) */
    [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)] /* reserved words 76-79 */
    public ushort[] words76_79;
    public ushort major_rev_num; /* (word 80) */
    public ushort minor_rev_num; /* (word 81) */
    /// <summary>
    /// Private, but still part of the layout. Removing it would shift words 83 to 255.
    /// </summary>
    private ushort command_set_1; /* (word 82) bits 8->0 set if supported */
    public ushort command_set_2; /* (word 83) bits 14->0 set if supported */
    public ushort cfsse; /* (word 84) bits 14->0 set if supported */
    public ushort cfs_enable_1; /* (word 85) bits 14->0 set if supported */
    public ushort cfs_enable_2; /* (word 86) bits 14->0 set if supported */
    public ushort csf_default; /* (word 87) bits 14->0 set if supported */
    public ushort dma_ultra; /* (word 88) bits 6->0 set if supported */
    public ushort trseuc; /* time required for security erase unit completion */
    public ushort trsEuc; /* time required for enhanced erase unit completion */
    public ushort CurAPMvalues; /* current APM values */
    public ushort mprc; /* master password revision code */
    public ushort hw_config; /* hardware config (word 93) */
                             /* bit 14 : reserved (0)
                              *
                              * bit 13 : 1 -> device detected CBLID- above Vih
                              *          0 -> device detected CBLID- below Vl
                              * bits 12-8 : Device 1 response when Device 0 
                              *             accesses Device 1.
                              * bits 7-0  : in compatibility mode
                              *      bit 7 : Reserved
                              *      bit 6 : Device 1 responds when Device 0 is selected
                              *      bit 5 : Reserved
                              *      bit 4 : Device 1 detected the assertion of
                              *              DASP-.
                              *      bit 3 : Device 1 detected the assertion of
                              *              PDIAG-.
                              *      bit 2-1 : Reserved
                              *      bit 0 : Shall be set to one to indicate a  
                              *              device is present
                              * in native mode:
                              *      bits 7-1 : Reserved
                              *      bit 0 : Shall be set to one to indicate a 
                              *              device is present
                              */

    public ushort acoustic; /* (word 94) */
                            /* 15:8  Vendor's recommended value.
                             *  7:0 Current value. 
                             * Obsolete from ATAPI-6 onwards
                             */
    public ushort msrqs; /* min stream request size */
    public ushort sxfert; /* stream transfer time */
    public ushort sal; /* stream access latency */
    /// <summary>
    /// Words 98 to 99.
    /// </summary>
    public uint spg; /* stream performance granularity */
    /// <summary>
    /// Words 100 to 103, the 48-bit LBA sector count. For example, 1953525168 sectors × 512 bytes ≈
    /// 1.0 TB.
    /// </summary>
    public ulong lba_capacity_2;
    /// <summary>
    /// Each reserved array size must equal its word range, here 22 words, or every later field
    /// lands at the wrong offset.
    /// </summary>
    [MarshalAs(UnmanagedType.ByValArray, SizeConst = 22)] /* reserved words 104-125 */
    public ushort[] words104_125;
    public ushort last_lun; /* (word 126) */
    public ushort word127; /* (word 127) Feature Set Removable Media Notification */
    public ushort dlf; /* (word 128) device lock function
                      * 15:9 reserved
                      *  8 security level 1:max 0:high
                      *  7:6 reserved
                      *  5 enhanced erase
                      *  4 expire
                      *  3 frozen
                      *  2 locked
                      *  1 en/disabled
                      *  0 capability
                      */
    public ushort csfo; /* (word 129) current set features options
                     * 15:4 reserved
                     *  3 auto reassign
                     *  2 reserved
                     *  1 write cache
                     *  0 read cache
                     */
    [MarshalAs(UnmanagedType.ByValArray, SizeConst = 26)] /* reserved words 130-155 */
    public ushort[] words130_155;
    public ushort word156; /* reserved vendor words 156-159 */
    [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)]
    public ushort[] words157_159;
    public ushort cfa_power; /* (word 160) CFA power modes */
    [MarshalAs(UnmanagedType.ByValArray, SizeConst = 15)] /* reserved words 161-175 */
    public ushort[] words161_175;
    [MarshalAs(UnmanagedType.ByValArray, SizeConst = 30)] /* words 176-205 current media serial number */
    public ushort[] words176_205;
    [MarshalAs(UnmanagedType.ByValArray, SizeConst = 49)] /* reserved words 206-254 */
    public ushort[] words206_254;
    /// <summary>
    /// When bits 7:0 are 0xA5, the checksum byte makes all 512 bytes sum to zero modulo 256.
    /// </summary>
    public ushort integrity_word; /* (word 255) 15:8 Checksum
                         * 7:0 Signature
                         */
}
