/*
 * Holds per-chip sorting data for a frame. SortValue stores position indices within a frame and a
 * chip set, plus label coordinates, a frame index and a repeat count. SortClass has no members.
 */
using Newtonsoft.Json;

namespace Brivono.Algorithm.Chip
{
    public class SortClass
    {
        public SortClass()
        {
        }
    }

    /// <summary>
    /// 制茶道一帧单片数据
    /// </summary>
    public class SortValue
    {
        /// <summary>
        /// Backing fields for the properties below; each defaults to 0.
        /// </summary>
        int _FRI;
        int _FCI;
        int _CSI;
        int _Repeat;
        int _Row;
        int _Column;
        int _labelX;
        int _labelY;
        int _frameIndex;

        /// <summary>
        /// Label coordinates and frame index are not set by either constructor and stay 0 until
        /// assigned.
        /// </summary>
        public int LabelX { get => _labelX; set => _labelX = value; }
        public int LabelY { get => _labelY; set => _labelY = value; }
        public int FrameIndex { get => _frameIndex; set => _frameIndex = value; }

        /// <summary>
        /// 当前帧的行号
        /// </summary>
        public int FRI
        {
            get { return _FRI; }
            set { _FRI = value; }
        }
        /// <summary>
        /// 当前帧的列号
        /// </summary>
        public int FCI
        {
            get { return _FCI; }
            set { _FCI = value; }
        }
        /// <summary>
        /// 当前芯片组行号
        /// </summary>
        public int CSI
        {
            get { return _CSI; }
            set { _CSI = value; }
        }
        /// <summary>
        /// 芯片组重复检测数
        /// </summary>
        public int Repeat
        {
            get { return _Repeat; }
            set { _Repeat = value; }
        }
        /// <summary>
        /// 芯片组列号
        /// </summary>
        public int Row
        {
            get { return _Row; }
            set { _Row = value; }
        }
        /// <summary>
        /// 每行多少个
        /// </summary>
        public int Column
        {
            get { return _Column; }
            set { _Column = value; }
        }

        /// <summary>
        /// Stores the frame row and column, the chip set index, and the row and column values.
        /// LabelX, LabelY, FrameIndex and Repeat are left at 0.
        /// </summary>
        public SortValue(int frameRowIndex, int frameColumnIndex, int chipSetIndex, int row, int column)
        {
            this.FRI = frameRowIndex;
            this.FCI = frameColumnIndex;
            this.CSI = chipSetIndex;
            this.Row = row;
            this.Column = column;
        }

        /// <summary>
        /// Parameterless constructor leaves every value at 0, for example so properties can be
        /// filled one by one or by a serializer.
        /// </summary>
        public SortValue()
        {
        }
    }
}
