/*
 * Groups the MIDI output settings into one object made of small setting classes, each holding its
 * values in public fields. Every setting class calls its own init() from its constructor, so a new
 * CMidiSetting starts at the defaults. Calling init() on one part resets only that part without
 * replacing the object, so existing references and bindings to it stay valid.
 */
using System;

namespace DataGuitarist
{
    /// <summary>
    /// MIDI設定（各設定は init() で既定値に戻る。作成時も既定値）
    /// </summary>
    public class CMidiSetting
    {
        public CStringMidiChannel m_cStringMidiChannel = new CStringMidiChannel();
        public COpenNoteNumber m_cOpenNoteNumber = new COpenNoteNumber();
        public CNumberVelocity m_cNumberVelocity = new CNumberVelocity();
        public CPitchOutType m_cPitchOutType = new CPitchOutType();
        public CProgramChange m_cProgramChange = new CProgramChange();
        public CSendAtStartPlay m_cSendAtStartPlay = new CSendAtStartPlay();
        public CLookaheadBeatCount m_cLookaheadBeatCount = new CLookaheadBeatCount();
        public CStringIntervalSetting m_cStringIntervalSetting = new CStringIntervalSetting();
        public CUnpickedTick m_cUnpickedTick = new CUnpickedTick();
    }

    /// <summary>弦ごとのMIDIチャンネル（0-15）</summary>
    public class CStringMidiChannel
    {
        public byte[] m_bChannel = new byte[6];

        public CStringMidiChannel() { init(); }

        public void init()
        {
            // The default maps string index n to channel n, for example string 0 to channel 0 and
            // string 5 to channel 5.
            for (byte l_bStringNo = 0; l_bStringNo < 6; l_bStringNo++)
            {
                m_bChannel[l_bStringNo] = l_bStringNo;
            }
        }
    }

    /// <summary>弦ごとの開放弦ノート番号</summary>
    public class COpenNoteNumber
    {
        public byte[] m_bDefNum = new byte[6];

        public COpenNoteNumber() { init(); }

        public void init()
        {
            // Copies into the existing array instead of assigning a new one, so code holding
            // m_bDefNum sees the reset values; the velocity table uses the same pattern.
            new byte[] { 64, 59, 55, 50, 45, 40 }.CopyTo(m_bDefNum, 0);
        }
    }

    /// <summary>ピック強さ1-9（インデックス0-8）のベロシティ</summary>
    public class CNumberVelocity
    {
        public int[] m_iVelocity = new int[9];

        public CNumberVelocity() { init(); }

        public void init()
        {
            // The values rise in steps of about 127/9, so strength 9 (index 8) gives the MIDI
            // maximum of 127.
            new int[] { 14, 28, 42, 56, 71, 85, 99, 113, 127 }.CopyTo(m_iVelocity, 0);
        }
    }

    /// <summary>ピッチの出力方法</summary>
    public class CPitchOutType
    {
        public EPitchOutType m_bPitchOutType;

        public CPitchOutType() { init(); }

        public void init()
        {
            // PitchBend is the first EPitchOutType member, so this default equals the zero value
            // of the enum.
            m_bPitchOutType = EPitchOutType.PitchBend;
        }
    }

    /// <summary>バンクセレクトとプログラムチェンジ</summary>
    public class CProgramChange
    {
        public int m_iControlChangeMSB;
        public int m_iControlChangeLSB;
        public int m_iProgramChangeNo;

        public CProgramChange() { init(); }

        public void init()
        {
            m_iControlChangeMSB = 0;
            m_iControlChangeLSB = 0;
            // GM 26 Acoustic Guitar(steel)
            m_iProgramChangeNo = 25;
        }
    }

    /// <summary>再生開始時に音源設定を送るか（画面のチェックボックスにバインド）</summary>
    public class CSendAtStartPlay : CNotifyPropertyBase
    {
        private bool m_bSendAtStart;

        public bool m_bSend
        {
            get { return m_bSendAtStart; }
            set
            {
                m_bSendAtStart = value;
                NotifyPropertyChanged();
            }
        }

        public CSendAtStartPlay() { init(); }

        public void init()
        {
            // Assigns through the property rather than the field, so a bound checkbox also updates
            // when init() resets the value.
            m_bSend = false;
        }
    }

    /// <summary>スクロール時の先読み拍数</summary>
    public class CLookaheadBeatCount
    {
        public int m_iCount;

        // 先読みのグリッドTick数（1拍12Tick）
        public int m_iCountTick
        {
            // With the default count of 2, this gives 2 × 12 = 24 grid ticks.
            get { return m_iCount * 12; }
        }

        public CLookaheadBeatCount() { init(); }

        public void init()
        {
            m_iCount = 2;
        }
    }

    /// <summary>既定の弦間隔番号（0-9）と広がり</summary>
    public class CStringIntervalSetting
    {
        public int m_iDefaultNo;
        public int m_iSpread;

        public CStringIntervalSetting() { init(); }

        public void init()
        {
            m_iDefaultNo = 3;
            m_iSpread = 1;
        }
    }

    /// <summary>空ピックの音の長さ（Tick480、40でグリッド1Tick）</summary>
    public class CUnpickedTick
    {
        public int m_iTickCount;

        public CUnpickedTick() { init(); }

        public void init()
        {
            // 40 out of 480 ticks per beat is 480 / 12, which is one grid tick.
            m_iTickCount = 40;
        }
    }
}
