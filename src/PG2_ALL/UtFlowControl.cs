/*
 * Holds the automatic scan motion parameters for the two ports as plain public fields. For each
 * port these are table start and end, scan count, a two-element CCD shift array, Z height, and PPC
 * and station indices. The constructor ignores its PPC count argument, so every value in Data
 * starts at zero.
 */
using System;

namespace UTModule
{
    /// <summary>
    /// 各Port(0:Port1 C面, 1:Port2 S面)自動掃描的運動參數
    /// </summary>
    public class UtFlowControl
    {
        public FlowData Data = new FlowData();

        public UtFlowControl(Int32 PpcMaxNumber)
        {
        }

        public class FlowData
        {
            public float Port1_Table_Start;
            public float Port1_Table_End;
            public Int32 Port1_ScanNumber;
            public float[] Port1_CCD_Shift = new float[2];
            public float Port1_Z;
            public Int32 Port1_iPPC;
            public Int32 Port1_iStation;

            public float Port2_Table_Start;
            public float Port2_Table_End;
            public Int32 Port2_ScanNumber;
            public float[] Port2_CCD_Shift = new float[2];
            public float Port2_Z;
            public Int32 Port2_iPPC;
            public Int32 Port2_iStation;
        }
    }
}
