/*
 * A dialog that lists the MIDI output ports reported by m_pcMidiCtrlWrapper, preselects the
 * current port, and writes the chosen port's number and name into the MidiDevice passed to the
 * constructor.
 */
using System.Windows;

namespace DataGuitarist
{
    /// <summary>
    /// MIDI出力ポートの選択画面
    /// OKで選んだポートの番号と名前を、キャンセルでは今のポートの番号と名前を MidiDevice に残す
    /// </summary>
    public partial class MidiSetUp : Window
    {
        /// <summary>
        /// Must be set before the window loads, because MidiSetUp_Loaded calls it.
        /// </summary>
        public MidiCtrlWrapper m_pcMidiCtrlWrapper;
        private MidiDevice m_cMidiDevice;

        public MidiSetUp(int in_iNowDeviceNumber, ref MidiDevice ref_cMidiDevice)
        {
            InitializeComponent();
            m_cMidiDevice = ref_cMidiDevice;
            m_cMidiDevice.m_sDeviceNumber = in_iNowDeviceNumber;
        }

        /// <summary>
        /// 出力ポートを一覧にして、今のポートを選択する（リストの番号がデバイス番号）
        /// </summary>
        private void MidiSetUp_Loaded(object sender, RoutedEventArgs e)
        {
            int l_iCount = m_pcMidiCtrlWrapper.GetMidiOutDeviceCount();
            for (int l_iDeviceNo = 0; l_iDeviceNo < l_iCount; l_iDeviceNo++)
            {
                LBMidiOutPort.Items.Add(m_pcMidiCtrlWrapper.GetMidiOutDeviceName(l_iDeviceNo));
            }
            // An out-of-range current number, for example -1, leaves nothing selected and the
            // stored name unchanged.
            if (0 <= m_cMidiDevice.m_sDeviceNumber && l_iCount > m_cMidiDevice.m_sDeviceNumber)
            {
                LBMidiOutPort.SelectedIndex = m_cMidiDevice.m_sDeviceNumber;
                m_cMidiDevice.m_sDeviceName = (string)LBMidiOutPort.SelectedItem;
            }
        }

        private void BtOK_Click(object sender, RoutedEventArgs e)
        {
            // With nothing selected, OK keeps the number and name already stored.
            if (0 <= LBMidiOutPort.SelectedIndex)
            {
                m_cMidiDevice.m_sDeviceNumber = LBMidiOutPort.SelectedIndex;
                m_cMidiDevice.m_sDeviceName = (string)LBMidiOutPort.SelectedItem;
            }
            // Closes the dialog with a true result.
            DialogResult = true;
        }
    }
}
