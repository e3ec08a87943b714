/*
 * Builds the fixed value lists that combo boxes bind to, mapping a stored value to its display
 * text where the two differ, plus a five-way radio selection that notifies the view when it is
 * set.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace DataGuitarist
{
    /// <summary>MIDIチャンネルのコンボ（0-15を1-16で表示）</summary>
    public class MidiChannelDic
    {
        /// <summary>
        /// The key 0-15 is the stored channel and the value is the 1-16 shown, so key 9 shows "10".
        /// </summary>
        public Dictionary<int, string> MidiChDic { get; } =
            Enumerable.Range(0, 16).ToDictionary(l_iCh => l_iCh, l_iCh => (l_iCh + 1).ToString());
    }

    /// <summary>開放弦ノート番号のコンボ（0-127と音名）</summary>
    public class BaseNoteNumberDic
    {
        private static readonly string[] msc_sNoteName = { "C", "C#", "D", "D#", "E", "F", "F#", "G", "G#", "A", "A#", "B" };

        /// <summary>
        /// The text is the number, the note name, then the octave: 60 gives "60 C4" (60 % 12 = 0,
        /// 60 / 12 - 1 = 4), and 0 gives "0 C-1".
        /// </summary>
        public Dictionary<int, string> BaseNoteNoDic { get; } =
            Enumerable.Range(0, 128).ToDictionary(l_iNo => l_iNo, l_iNo => string.Format("{0} {1}{2}", l_iNo, msc_sNoteName[l_iNo % 12], l_iNo / 12 - 1));
    }

    /// <summary>プログラムチェンジのコンボ（0-127を1-128で表示）</summary>
    public class ValueList7bit128Dic
    {
        public Dictionary<int, int> Value7bit128Dic { get; } =
            Enumerable.Range(0, 128).ToDictionary(l_iNo => l_iNo, l_iNo => l_iNo + 1);
    }

    /// <summary>数値のコンボ</summary>
    public class CValueList
    {
        public List<int> ValueList { get; }

        protected CValueList(IEnumerable<int> in_cValues)
        {
            // The sequence is copied into a list once, at construction; each subclass passes only
            // its range.
            ValueList = in_cValues.ToList();
        }
    }

    /// <summary>ベロシティ 1-127</summary>
    public class ValueList7bitNoZero : CValueList
    {
        public ValueList7bitNoZero() : base(Enumerable.Range(1, 127)) { }
    }

    /// <summary>バンクセレクト 0-127</summary>
    public class ValueList7bit : CValueList
    {
        public ValueList7bit() : base(Enumerable.Range(0, 128)) { }
    }

    /// <summary>弦間隔番号 0-9</summary>
    public class ValueList9 : CValueList
    {
        public ValueList9() : base(Enumerable.Range(0, 10)) { }
    }

    /// <summary>1-4</summary>
    public class ValueList4 : CValueList
    {
        public ValueList4() : base(Enumerable.Range(1, 4)) { }
    }

    /// <summary>空ピックの音の長さ（Tick480）</summary>
    public class ValueListUnpickTick : CValueList
    {
        public ValueListUnpickTick() : base(new int[] { 10, 20, 30, 40, 60, 80, 120 }) { }
    }

    /// <summary>5つのラジオボタンの選択（IsCheckedをバインド）</summary>
    public class CRadioButtonBinging5 : CNotifyPropertyBase
    {
        private NumberEnum5 m_eNumValue = NumberEnum5.One;

        public NumberEnum5 NumValue
        {
            get { return m_eNumValue; }
            set
            {
                m_eNumValue = value;
                // Notifies on every set, even when the value is unchanged, under the name
                // NumValue.
                NotifyPropertyChanged();
            }
        }
    }
}
