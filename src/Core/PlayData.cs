/*
 * Holds the shared data types of play processing: a change-notification base for bound values, the
 * event record that both the play queue and the SMF writer read, a row of the play-state
 * transition table, the progress of event making, each string's play state, and a per-tick record
 * of the six strings for the one-channel legato mode.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace DataGuitarist
{
    /// <summary>
    /// 画面にバインドされ、コードからも変更される値の変更通知
    /// </summary>
    public class CNotifyPropertyBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// CallerMemberName fills in the name of the calling property, so a setter calls this with
        /// no argument and the bound view refreshes that property.
        /// </summary>
        protected void NotifyPropertyChanged([CallerMemberName] string in_sPropertyName = null)
        {
            // With no subscriber the event is null and nothing is raised.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(in_sPropertyName));
        }
    }

    /// <summary>
    /// MIDIイベント・演奏位置イベント（演奏キューとSMF書き出しで使う）
    /// </summary>
    public class CNOTEEVENT
    {
        // 制御イベントの弦番号（弦0-5以外：SMFではトラック0に書く）
        public const byte msc_bControlEvent = 0xFF;

        /// <summary>
        /// 0-5 for a string, or msc_bControlEvent for an event that belongs to no string.
        /// </summary>
        public byte m_bStringNo;
        // SMF用の時刻（分解能480）
        public Int32 m_iPlayTick480;
        /// <summary>
        /// The type decides which of the other fields carry meaning; a GS system exclusive event,
        /// for example, takes its part from the channel and its address and value from Data1 and
        /// Data2.
        /// </summary>
        public MidiPlayState m_eEventType;
        // 演奏位置（グリッドのTick）
        public Int32 m_iPlayTick;
        // 演奏キューの出力時刻（タイマ開始からのms）
        public Int32 m_iPlayTime;
        public byte m_bChannel;
        public byte m_bData1;
        public byte m_bData2;
        // テンポ×10（eTempoChange用）
        public Int32 m_iTempo10Times;
    }

    /// <summary>
    /// 演奏状態×フレットピックイベント＝演奏処理指示 の遷移表の1行
    /// </summary>
    public class FRETNEEDOPERATION
    {
        /// <summary>
        /// Read as one step: in state l_eNowSts, event l_iFPEvt leads to l_eNxtSts, and the
        /// remaining fields say what to do on that step.
        /// </summary>
        public STSTATUS l_eNowSts;
        public FRETPICKEVENT l_iFPEvt;
        public STSTATUS l_eNxtSts;
        public ENOTEOFFTYPE l_eNoteOf;
        public bool l_bPitch0;
        public bool l_bFretUd;
        public bool l_bNoteUd;
        public EPLAYEVENTTYPE l_ePlayEvent;
    }

    /// <summary>
    /// イベント作成の進み具合
    /// </summary>
    public class CPlayTime
    {
        // 最後に作成したイベントの出力時刻(ms)
        public Int32 m_iLastOutTime;
        // 作成位置（Tick480）
        public Int32 m_iMakeTick480;
        // 作成位置（グリッドのTick）GetNextTickにrefで渡すのでフィールド
        public Int32 m_iMakeTickCount;
    }

    /// <summary>
    /// 弦1本の演奏状態
    /// </summary>
    public class PlayStringStatus
    {
        public STSTATUS m_sStatus;
        // 押さえているフレット
        public byte m_bFretNo;
        // 鳴らしているノートのフレット
        public byte m_bNoteOnFretNo;
        // 直前のピッキングのベロシティ
        public byte m_bFoceNoteOnVelocity;

        /// <summary>
        /// 開放弦で音を出していない状態に戻す
        /// </summary>
        public void SetDefault()
        {
            m_sStatus = STSTATUS.Z_OFF;
            m_bFretNo = 0;
            m_bNoteOnFretNo = 0;
            m_bFoceNoteOnVelocity = 0;
        }
    }

    /// <summary>
    /// PHLegato1Channel用：1Tick分の6弦の処理の記録
    /// </summary>
    public class Prominy1ChannelControlStatus
    {
        /// <summary>
        /// Each array has one entry per string, indexed 0-5.
        /// </summary>
        public FRETNEEDOPERATION[] m_cFretOperationLog6 = new FRETNEEDOPERATION[6];
        public byte[] m_bLastFretNo = new byte[6];
        public byte[] m_bNextFretNo = new byte[6];
        public STSTATUS[] m_sLastPlayStringStatus = new STSTATUS[6];
        public STSTATUS[] m_sNextPlayStringStatus = new STSTATUS[6];
        // 最小のずらし量（readFretが最小値を残すので、どのずらし量より大きい値から始める）
        public Int32 m_iSmallestTick480 = Int32.MaxValue;
        public Int32 m_iSmallestTime = Int32.MaxValue;
        public byte m_b1StringMidiChannel;
    }
}
