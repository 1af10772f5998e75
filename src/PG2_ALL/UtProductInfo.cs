/*
 * Keeps the scan settings a PPC reports for the two sides, each array holding index 0 for the C
 * side and 1 for the S side. From them it derives the auto-run table start and end, the view
 * count, the CCD shift and the Z height. The table end comes from either the single-scan settings
 * or the multi-scan settings, chosen by that side's enable flag; the multi-scan fields start at
 * the values shown. Every getter indexes the arrays by Side directly, so a Side outside 0..1
 * throws IndexOutOfRangeException.
 */
using System;

namespace UTModule
{
    /// <summary>
    /// PPC送來的產品資訊，陣列索引為面 (ID % 2，0:Port1 C面, 1:Port2 S面)
    /// </summary>
    public class UtProductInfo
    {
        public ProductData PPCData = new ProductData();

        public UtProductInfo(Int32 PpcMaxNumber)
        {
        }

        public class ProductData
        {
            public float[] m_State_Height = new float[2];
            public float[] m_State_CheckWidth = new float[2];
            public float[] m_State_ZHeight = new float[2];
            public float[] m_State_XStartPoint = new float[2];
            public float[] m_State_YStartPoint = new float[2];
            public float[] m_Pixelmm = new float[2];
            public Int32[] m_State_ViewCount = new Int32[2];
            public Int32[] m_State_ViewLineNum = new Int32[2];
            public Int32[] m_State_ViewWidth = new Int32[2];
            public Int32[] m_State_OverPixel = new Int32[2];

            // 多段掃描設定，預設值同 CMultiScan.ini / SMultiScan.ini 的預設值
            public bool bMSScanCEnable = false;
            /// <summary>
            /// With these defaults (one region, no gap), an enabled multi-scan spans exactly one
            /// height of 100 past the start.
            /// </summary>
            public float fMSScanCHeight = 100f;
            public Int32 nMSScanCTripRegions = 1;
            public float fMSScanCTripGap = 0;
            public Int32 nMSScanCPcsNumber = 2;
            public bool bMSScanSEnable = false;
            public float fMSScanSHeight = 100f;
            public Int32 nMSScanSTripRegions = 1;
            public float fMSScanSTripGap = 0;
            public Int32 nMSScanSPcsNumber = 2;

            public float Get_AutoRun_Table_Start(Int32 Side)
            {
                return m_State_XStartPoint[Side];
            }

            /// <summary>
            /// 開始位置加掃描長度：每行View數 * 單位間距，多段掃描時為各段高度加段間距
            /// </summary>
            public float Get_AutoRun_Table_End(Int32 Side)
            {
                // Example without multi-scan: start 10, 4 view lines and height 2.5 give 20. With
                // it: start 10, 3 regions of 100 and gap 5 give 10 + 300 + 10 = 320, since gaps
                // count only between regions.
                bool enable = (Side == 0) ? bMSScanCEnable : bMSScanSEnable;
                if (!enable)
                    return Get_AutoRun_Table_Start(Side) + m_State_ViewLineNum[Side] * m_State_Height[Side];

                Int32 regions = (Side == 0) ? nMSScanCTripRegions : nMSScanSTripRegions;
                float height = (Side == 0) ? fMSScanCHeight : fMSScanSHeight;
                float gap = (Side == 0) ? fMSScanCTripGap : fMSScanSTripGap;
                return Get_AutoRun_Table_Start(Side) + regions * height + (regions - 1) * gap;
            }

            public Int32 Get_AutoRun_ScanNumber(Int32 Side)
            {
                return m_State_ViewCount[Side];
            }

            /// <summary>
            /// 點燈偏移量，0:X軸、1:Y軸
            /// </summary>
            public float[] Get_AutoRun_CCD_Shift(Int32 Side)
            {
                // Builds a new array on each call; index 0 is the same value that
                // Get_AutoRun_Table_Start returns.
                return new float[] { m_State_XStartPoint[Side], m_State_YStartPoint[Side] };
            }

            public float Get_AutoRun_Z_Height(Int32 Side)
            {
                return m_State_ZHeight[Side];
            }
        }
    }
}
