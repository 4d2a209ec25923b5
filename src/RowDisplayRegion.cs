using UnityEngine;

public class RowDisplayRegion : DisplayRegion
{
	public int rowCurrent = 0;
	public int rowCount = 1;

    /// <summary>
    /// Passes the row count and current row to the material's _nr and _r properties.
    /// </summary>
    public override void UpdateShader()
    {
        base.UpdateShader();
        currentMaterial.SetFloat("_nr", rowCount);
        currentMaterial.SetFloat("_r", rowCurrent);
    }

    /// <summary>
    /// Rows count from 0 to rowCount - 1, and out-of-range values are ignored.
    /// </summary>
    public void SetRow(int row)
    {
        if (row >= 0 && row < rowCount)
            rowCurrent = row;
    }
}
