// Stands in for Aspose.Cells (a paid library, not to be used): the drawing geometry type.
namespace Aspose.Cells.Drawing;

/// <summary>
/// The geometry of a drawn shape; it holds no entity data.
/// </summary>
public class Geometry
{
}
