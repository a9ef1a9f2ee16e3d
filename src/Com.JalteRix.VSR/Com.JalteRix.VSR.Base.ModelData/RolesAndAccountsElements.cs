/*
 * Tile colour codes 0 to 9; Blue and Slate alias colCobalt (2) and colLightgrey (8).
 */
namespace Com.JalteRix.VSR.Base.ModelData
{
    public enum TileColors
    {
        colChewbacca = 0,
        colGolden = 1,
        colCobalt = 2,
        colObiWan = 3,
        colYoda = 4,
        colLeia = 5,
        colLuke = 6,
        colR2D2 = 7,
        colLightgrey = 8,
        colToyo = 9,
        Blue = colCobalt,
        Slate = colLightgrey,
    }
}
