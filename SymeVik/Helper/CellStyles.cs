/*
 * Numbered styles for cells: bold, plain, right-aligned, or bold and right-aligned.
 */
namespace SymeVik.Helper {
    public enum CellStyles {
        BoldStyle = 0,
        NoneStyle = 1,
        RightStyle = 2,
        BoldAndRightStyle = 3
    }
}
