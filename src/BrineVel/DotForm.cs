/*
 * Lists every ZedGraph SymbolType in a dialog with the caller's current type preselected and
 * returns the chosen one; OK can be pressed only while an item is selected.
 */
using System;
using System.Windows.Forms;
using ZedGraph;

namespace BrineVel
{
    /// <summary>
    /// Выбор формы точек графика
    /// </summary>
    public partial class DotForm : Form
    {
        public DotForm(SymbolType curType)
        {
            InitializeComponent();

            foreach (SymbolType type in Enum.GetValues(typeof(SymbolType)))
            {
                m_lbSymbols.Items.Add(type);
            }
            // Selecting curType fires SelectedIndexChanged, which enables OK, so a dialog accepted
            // at once returns the current type.
            m_lbSymbols.SelectedItem = curType;
        }

        /// <summary>
        /// Выбранная форма точек
        /// </summary>
        public SymbolType getResult()
        {
            return (SymbolType)m_lbSymbols.SelectedItem;
        }

        private void m_lbSymbols_SelectedIndexChanged(object sender, EventArgs e)
        {
            m_btOk.Enabled = m_lbSymbols.SelectedItem != null;
        }
    }
}
