/*
 * Holds the playback state shared by the window and the playing code: file name and version,
 * per-string status, stroke, play status, a reserved command, the loop range, the output port, the
 * tempo and the scroll flag. The classes are plain holders. CTempo and CBoolScroll raise change
 * notifications from their setters, so the bound controls follow values that code changes.
 */
using System;

namespace DataGuitarist
{
    /// <summary>
    /// 演奏状態・ファイル・ポート・テンポなど、画面と演奏処理が共有するデータ
    /// </summary>
    public class CPlayStateData
    {
        public string m_sFileVersion = "";
        public string m_sFileName = "";
        // 弦ごとの演奏状態（setNowPlayDataが作成する）
        public PlayStringStatus[] m_sPlayStringStatus = new PlayStringStatus[6];
        public CPlayTime m_cPlayTime = new CPlayTime();
        public CStrokeStatus m_cStrokeStatus = new CStrokeStatus();
        public CPlayStatus m_cPlayStatus = new CPlayStatus();
        public COperationReserve m_cOperationReserve = new COperationReserve();
        public CLoopStatus m_LoopStatus = new CLoopStatus();
        public CMidiPort m_cMidiPort = new CMidiPort();
        public CTempo m_cTempo = new CTempo();
        public CBoolScroll m_boolScroll = new CBoolScroll();
    }

    /// <summary>ストロークの状態</summary>
    public class CStrokeStatus
    {
        public STROKEUPDOWN m_eStroke = STROKEUPDOWN.E_NOSTROKE;
        // 1拍のTick数（GetStrokeTypeが割るので0にしない）
        public int m_iTickCount = 2;
    }

    /// <summary>再生状態</summary>
    public class CPlayStatus
    {
        private PLAYSTATUS m_ePlayStatus = PLAYSTATUS.E_STOP;

        public PLAYSTATUS GetPlayStatus()
        {
            return m_ePlayStatus;
        }

        public void SetPlayStatus(PLAYSTATUS in_ePlayStatus)
        {
            m_ePlayStatus = in_ePlayStatus;
        }
    }

    /// <summary>演奏中に予約された操作（次の演奏位置イベントで実行する）</summary>
    public class COperationReserve
    {
        public OPERATIONCOMMAND m_eCommand = OPERATIONCOMMAND.eNon;
        public int m_iTick;

        public void InitCommand()
        {
            m_eCommand = OPERATIONCOMMAND.eNon;
            // Clears the tick together with the command, so the next reservation starts from tick
            // 0.
            m_iTick = 0;
        }
    }

    /// <summary>ループ範囲（小節のインデックスとグリッドのTick、終端Tickは範囲外）</summary>
    public class CLoopStatus
    {
        public bool m_bLoop;
        public int m_iStartIndex = 1;
        public int m_iEndIndex = 1;
        public int m_iStartTick;
        /// <summary>
        /// Exclusive end; for example, a loop that covers ticks 0 through 47 stores 48 here.
        /// </summary>
        public int m_iPastEndTick;
    }

    /// <summary>MIDI出力ポート</summary>
    public class CMidiPort
    {
        // -2:ポート未選択
        public int m_iMidiOutDeviceNumber = -2;
        public string m_sMidiPortName = "";

        public bool IsMicrosoftGSWavetableSynthPort()
        {
            // An exact, case-sensitive comparison with the stored port name; any other spelling
            // returns false.
            return "Microsoft GS Wavetable Synth" == m_sMidiPortName;
        }
    }

    /// <summary>テンポ（画面のテンポ表示・スクロールバーにバインド）</summary>
    public class CTempo : CNotifyPropertyBase
    {
        private int m_iTempo10Times = 1200;

        // テンポ×10（1200 = 120.0 BPM）
        public int m_iValue10Times
        {
            get { return m_iTempo10Times; }
            set
            {
                m_iTempo10Times = value;
                NotifyPropertyChanged();
            }
        }

        // コードからテンポを設定する
        public int m_iValue10TimesForValueSetOnly
        {
            // A write-only entry that goes through m_iValue10Times, so the change notification
            // still fires for the bound display.
            set { m_iValue10Times = value; }
        }

        // グリッド1Tickのms（1拍12Tick：60000 / (m_iValue10Times / 10) / 12）
        public float m_fInterval
        {
            // 50000 / (tempo × 10) equals 60000 / (tempo × 10 / 10) / 12; at 1200 (120.0 BPM) this
            // gives about 41.67 ms per grid tick.
            get { return 50000f / m_iTempo10Times; }
        }
    }

    /// <summary>演奏位置へのスクロール追従（画面のチェックボックスにバインド）</summary>
    public class CBoolScroll : CNotifyPropertyBase
    {
        private bool m_bScroll;

        public bool m_bIsEnableScroll
        {
            get { return m_bScroll; }
            set
            {
                m_bScroll = value;
                NotifyPropertyChanged();
            }
        }
    }
}
