/*
 * Edits the beat count and per-beat tick count for a range of bars in a dialog. The caller fills a
 * CBarSettingValue, and the constructor shows it in the controls. The OK handler writes the
 * choices back into that same object, and m_bSetting tells the caller whether any values were
 * written.
 */
using System.Windows;

namespace DataGuitarist
{
    /// <summary>
    /// 小節設定画面とのやりとり
    /// </summary>
    public class CBarSettingValue
    {
        public int m_iSetBarCount;
        // 1小節の拍数(1-4)
        public int m_iBeatCount;
        // 1拍のTick数(12を割り切る数)
        public int m_iTickCount;
        public float m_fTempo;
        // 選択されている小節の範囲
        public int m_iStartBar;
        public int m_iEndBar;
        // 全小節に設定するか
        public bool m_bAllBar;
        // 全小節の設定を選べるか
        public bool m_bAllBarEnable;
        // OKで閉じたか
        public bool m_bSetting;
    }

    /// <summary>
    /// 選択小節の拍数と1拍のTick数の設定画面
    /// </summary>
    public partial class BarSetUp : Window
    {
        private CBarSettingValue m_cBarSetting;

        public BarSetUp(ref CBarSettingValue ref_cBarSetting)
        {
            InitializeComponent();
            // Stores the caller's own instance, so BtOK_Click writes into the object the caller
            // reads after the dialog closes.
            m_cBarSetting = ref_cBarSetting;

            LbBar.Content = string.Format("Bar {0} - {1}", m_cBarSetting.m_iStartBar, m_cBarSetting.m_iEndBar);
            // The items are boxed ints, so the (int) casts in BtOK_Click unbox them directly.
            ComBBeatCount.ItemsSource = new int[] { 1, 2, 3, 4 };
            ComBBeatCount.SelectedItem = m_cBarSetting.m_iBeatCount;
            // 1, 2, 3, 4, 6 and 12 are exactly the divisors of 12.
            ComBTickCount.ItemsSource = new int[] { 1, 2, 3, 4, 6, 12 };
            ComBTickCount.SelectedItem = m_cBarSetting.m_iTickCount;
            CheckBoxAllBar.IsChecked = m_cBarSetting.m_bAllBar;
            CheckBoxAllBar.IsEnabled = m_cBarSetting.m_bAllBarEnable;
        }

        private void BtOK_Click(object sender, RoutedEventArgs e)
        {
            // If either combo box has no selection, nothing is written and m_bSetting keeps its
            // value, but the dialog still closes with DialogResult true.
            if (null != ComBBeatCount.SelectedItem && null != ComBTickCount.SelectedItem)
            {
                m_cBarSetting.m_iBeatCount = (int)ComBBeatCount.SelectedItem;
                m_cBarSetting.m_iTickCount = (int)ComBTickCount.SelectedItem;
                // IsChecked is a bool?, so a null (indeterminate) state counts as false.
                m_cBarSetting.m_bAllBar = true == CheckBoxAllBar.IsChecked;
                m_cBarSetting.m_bSetting = true;
            }
            DialogResult = true;
        }
    }
}
