/*
 * Defines the row objects bound to the bar list and the tick grid. A FretItem is one grid tick
 * holding position, bar layout, tempo, play status, the stroke and six FretPickItem entries. The
 * twelve m_sSt… properties expose those entries as separate bindable columns and raise change
 * notifications under their own names. BarCountItem carries a bar number plus notifying loop and
 * play flags for the bar list.
 */
using System;

namespace DataGuitarist
{
    /// <summary>
    /// 小節表示の1行
    /// </summary>
    public class BarCountItem : CNotifyPropertyBase
    {
        private bool m_bLoopBar;
        private bool m_bPlayBar;

        /// <summary>
        /// A plain auto-property, so changing it after binding raises no notification.
        /// </summary>
        public int m_iBar { get; set; }

        // ループ範囲の小節
        public bool m_bLoop
        {
            get { return m_bLoopBar; }
            set
            {
                m_bLoopBar = value;
                NotifyPropertyChanged();
            }
        }

        // 演奏中の小節
        public bool m_bPlay
        {
            get { return m_bPlayBar; }
            set
            {
                m_bPlayBar = value;
                NotifyPropertyChanged();
            }
        }
    }

    /// <summary>
    /// 1弦分のピックとフレットの入力
    /// </summary>
    public class FretPickItem
    {
        /// <summary>
        /// Both strings start empty rather than null, so saving writes empty fields.
        /// </summary>
        public string m_sPick = "";
        public string m_sFret = "";
    }

    /// <summary>
    /// シーケンスの1Tick（ストローク、6弦のピックとフレット）
    /// </summary>
    public class FretItem : CNotifyPropertyBase
    {
        private string m_sStrokeValue = "";

        public int m_iBar { get; set; }
        public int m_iBeat { get; set; }
        public int m_iTick { get; set; }
        // 小節の拍数と1拍のTick数（小節の先頭Tickに入る）
        public int m_iBeatCount { get; set; }
        public int m_iTickCount { get; set; }
        public int m_iTempo10Times { get; set; }
        // 0:演奏Tick 1:通過するTick 2:小節の拍数外
        public int m_iTickPlayStatus { get; set; }

        // 演奏Tickの行だけ表示する
        public bool IsVisible
        {
            // Computed on each read and never notified, so changing m_iTickPlayStatus does not by
            // itself refresh a bound view.
            get { return 0 == m_iTickPlayStatus; }
        }

        /// <summary>
        /// Six separate instances, one per string, indexed 0-5; the CSV reader and CopyFretItem
        /// depend on this length.
        /// </summary>
        public FretPickItem[] m_sFretPick = new FretPickItem[]
        {
            new FretPickItem(), new FretPickItem(), new FretPickItem(),
            new FretPickItem(), new FretPickItem(), new FretPickItem()
        };

        public string m_sStroke
        {
            get { return m_sStrokeValue; }
            set
            {
                m_sStrokeValue = value;
                NotifyPropertyChanged();
            }
        }

        // グリッドの列：m_sFretPick[n] と同じ値
        public string m_sSt0Pick { get { return m_sFretPick[0].m_sPick; } set { SetPick(0, value); } }
        public string m_sSt1Pick { get { return m_sFretPick[1].m_sPick; } set { SetPick(1, value); } }
        public string m_sSt2Pick { get { return m_sFretPick[2].m_sPick; } set { SetPick(2, value); } }
        public string m_sSt3Pick { get { return m_sFretPick[3].m_sPick; } set { SetPick(3, value); } }
        public string m_sSt4Pick { get { return m_sFretPick[4].m_sPick; } set { SetPick(4, value); } }
        public string m_sSt5Pick { get { return m_sFretPick[5].m_sPick; } set { SetPick(5, value); } }
        public string m_sSt0Fret { get { return m_sFretPick[0].m_sFret; } set { SetFret(0, value); } }
        public string m_sSt1Fret { get { return m_sFretPick[1].m_sFret; } set { SetFret(1, value); } }
        public string m_sSt2Fret { get { return m_sFretPick[2].m_sFret; } set { SetFret(2, value); } }
        public string m_sSt3Fret { get { return m_sFretPick[3].m_sFret; } set { SetFret(3, value); } }
        public string m_sSt4Fret { get { return m_sFretPick[4].m_sFret; } set { SetFret(4, value); } }
        public string m_sSt5Fret { get { return m_sFretPick[5].m_sFret; } set { SetFret(5, value); } }

        /// <summary>
        /// The notification name is built from the string number (3 gives m_sSt3Pick). It must stay
        /// in step with the property names above, or the grid cell will not refresh.
        /// </summary>
        private void SetPick(int in_iStringNo, string in_sValue)
        {
            m_sFretPick[in_iStringNo].m_sPick = in_sValue;
            NotifyPropertyChanged("m_sSt" + in_iStringNo + "Pick");
        }

        /// <summary>
        /// Same pattern for frets: string 0 notifies m_sSt0Fret.
        /// </summary>
        private void SetFret(int in_iStringNo, string in_sValue)
        {
            m_sFretPick[in_iStringNo].m_sFret = in_sValue;
            NotifyPropertyChanged("m_sSt" + in_iStringNo + "Fret");
        }
    }
}
