/*
 * Declares the handler signature that takes a sender and a DataGridViewCheckboxHeaderEventArgs.
 */
namespace Calnoren.Common.Helper
{
    public delegate void DataGridViewCheckboxHeaderEventHander(object sender,DataGridViewCheckboxHeaderEventArgs e);

}
