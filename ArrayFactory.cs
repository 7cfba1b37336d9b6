using System;

public static class ArrayFactory
{
    #region Array creation and manipulation utilities

    /// <summary>
    /// Shallow copy: reference elements are shared with the source. Null in, null out.
    /// </summary>
    public static T[] CloneArray<T>(this T[] aArray)
    {
        if (aArray == null)
            return null;
        var lArrayCopy = new T[aArray.Length];
        aArray.CopyTo(lArrayCopy, 0);
        return lArrayCopy;
    }

    // 2 dimensions
    public static T[,] CreateArray2D<T>(int aW, int aH) where T : new()
    {
        // Each cell gets its own new T, so no two cells share an instance.
        var lArray = new T[aW, aH];
        for (int i = 0; i < aW; ++i)
            for (int j = 0; j < aH; ++j)
                lArray[i, j] = new T();
        return lArray;
    }

    // 3 dimensions
    public static T[,,] CreateArray3D<T>(int aW, int aH, int aD) where T : new()
    {
        var lArray = new T[aW, aH, aD];
        for (int i = 0; i < aW; ++i)
            for (int j = 0; j < aH; ++j)
                for (int k = 0; k < aD; ++k)
                    lArray[i, j, k] = new T();
        return lArray;
    }

    // 1 dimension
    public static T[] bwx<T>(int aW) where T : new()
    {
        var lNewArray = new T[aW];
        for (int i = 0; i < aW; ++i)
            lNewArray[i] = new T();
        return lNewArray;
    }

    // Jagged
    // 2 dimensions: T[aW][aH]
    public static T[][] bwy<T>(int aW, int aH) where T : new()
    {
        var lArray = new T[aW][];
        for (int i = 0; i < aW; ++i)
            lArray[i] = bwx<T>(aH);
        return lArray;
    }

    // 3 dimensions: T[aW][aH][aD]
    public static T[][][] CreateJagged3D<T>(int aW, int aH, int aD) where T : new()
    {
        var lArray = new T[aW][][];
        for (int i = 0; i < aW; ++i)
        {
            lArray[i] = new T[aH][];
            for (int j = 0; j < aH; ++j)
                lArray[i][j] = new T[aD];
        }
        return lArray;
    }

    // 4 dimensions: T[aW][aH][aD][aF]
    public static T[][][][] CreateJagged4D<T>(int aW, int aH, int aD, int aF) where T : new()
    {
        var lArray = new T[aW][][][];
        for (int i = 0; i < aW; ++i)
        {
            lArray[i] = new T[aH][][];
            for (int j = 0; j < aH; ++j)
            {
                lArray[i][j] = new T[aD][];
                for (int k = 0; k < aD; ++k)
                    lArray[i][j][k] = new T[aF];
            }
        }
        return lArray;
    }

    // 5 dimensions: T[aW][aH][aD][aF][aE]
    public static T[][][][][] CreateJagged5D<T>(int aW, int aH, int aD, int aF, int aE) where T : new()
    {
        var lArray = new T[aW][][][][];
        for (int i = 0; i < aW; ++i)
        {
            lArray[i] = new T[aH][][][];
            for (int j = 0; j < aH; ++j)
            {
                lArray[i][j] = new T[aD][][];
                for (int k = 0; k < aD; ++k)
                {
                    lArray[i][j][k] = new T[aF][];
                    for (int l = 0; l < aF; ++l)
                        lArray[i][j][k][l] = new T[aE];
                }
            }
        }
        return lArray;
    }

    // Fills all cells with value
    public static void Fill<T>(this T[] aArray, T aValue, int aCount = -1)
    {
        // A negative count means the whole array; a count above Length throws.
        if (aCount < 0)
            aCount = aArray.Length;
        for (int i = 0; i < aCount; i++)
            aArray[i] = aValue;
    }

    // 2-dimensions
    public static void Fill<T>(this T[,] aArray, T aValue)
    {
        int lW = aArray.GetLength(0);
        int lH = aArray.GetLength(1);
        for (int i = 0; i < lW; ++i)
            for (int j = 0; j < lH; ++j)
                aArray[i, j] = aValue;
    }

    // 3-dimensions
    public static void Fill<T>(this T[,,] aArray, T aValue)
    {
        int lW = aArray.GetLength(0);
        int lH = aArray.GetLength(1);
        int lD = aArray.GetLength(2);
        for (int i = 0; i < lW; ++i)
            for (int j = 0; j < lH; ++j)
                for (int k = 0; k < lD; ++k)
                    aArray[i, j, k] = aValue;
    }

    // 4-dimensions
    public static void Fill<T>(this T[,,,] aArray, T aValue)
    {
        int lW = aArray.GetLength(0);
        int lH = aArray.GetLength(1);
        int lD = aArray.GetLength(2);
        int lF = aArray.GetLength(3);
        for (int i = 0; i < lW; ++i)
            for (int j = 0; j < lH; ++j)
                for (int k = 0; k < lD; ++k)
                    for (int l = 0; l < lF; ++l)
                        aArray[i, j, k, l] = aValue;
    }

    // Jagged
    // 2-dimensions
    public static void FillJagged<T>(this T[][] aArray, T aValue)
    {
        // A null row throws.
        int lW = aArray.Length;
        for (int i = 0; i < lW; ++i)
            Fill(aArray[i], aValue);
    }

    public static void bxh<T>(this T[] aArray)
    {
        // Sets every element to default(T).
        Array.Clear(aArray, 0, aArray.Length);
    }

    public static void ClearJagged<T>(this T[][] aArray)
    {
        int lW = aArray.Length;
        if (lW == 0)
            return;
        for (int i = 0; i < lW; ++i)
            Array.Clear(aArray[i], 0, aArray[i].Length);
    }

    // 2-dimensions
    public static void Clear<T>(this T[,] aArray)
    {
        // Length of a multi-dimensional array is the total cell count, e.g. 6 for 2x3, so all
        // cells are cleared.
        Array.Clear(aArray, 0, aArray.Length);
    }

    // 3-dimensions
    public static void Clear<T>(this T[,,] aArray)
    {
        Array.Clear(aArray, 0, aArray.Length);
    }

    // 4-dimensions
    public static void Clear<T>(this T[,,,] aArray)
    {
        Array.Clear(aArray, 0, aArray.Length);
    }

    // Copies aSrc into aDst, starting at aIdx in aDst. Array size must be equal or bigger than aSrc (array size + aIdx).
    public static void bxm<T>(this T[] aDst, T[] aSrc, int aIdx = 0)
    {
        aSrc.CopyTo(aDst, aIdx);
    }

    public static void bxm<T>(this T[][] aDst, T[][] aSrc, int aIdx = 0)
    {
        // Rows are taken from aDst's length, so aSrc needs at least as many rows, and each aDst
        // row needs aIdx plus the matching source row length.
        int lCount = aDst.Length;
        if (lCount == 0)
            return;
        for (int i = 0; i < lCount; ++i)
            aSrc[i].CopyTo(aDst[i], aIdx);
    }

    #endregion


    #region Array creator shortcuts

    /// <summary>
    /// Each shortcut fills every slot with a fresh default-constructed instance, like
    /// CreateInstances.
    /// </summary>
    public static LanguageEntry[] CreateJlArray(int aSize)
    {
        var lArray = new LanguageEntry[aSize];
        for (int i = 0; i < aSize; ++i)
            lArray[i] = new LanguageEntry();
        return lArray;
    }

    public static Menu[] CreateJfArray(int aSize)
    {
        var lArray = new Menu[aSize];
        for (int i = 0; i < aSize; ++i)
            lArray[i] = new Menu();
        return lArray;
    }

    public static TextSettings[] CreateJoArray(int aSize)
    {
        var lArray = new TextSettings[aSize];
        for (int i = 0; i < aSize; ++i)
            lArray[i] = new TextSettings();
        return lArray;
    }

    public static MenuEntry[] CreateHkArray(int aSize)
    {
        var lArray = new MenuEntry[aSize];
        for (int i = 0; i < aSize; ++i)
            lArray[i] = new MenuEntry();
        return lArray;
    }

    public static CustomGui.ScreenConfig[] CreateHArray(int aSize)
    {
        var lArray = new CustomGui.ScreenConfig[aSize];
        for (int i = 0; i < aSize; ++i)
            lArray[i] = new CustomGui.ScreenConfig();
        return lArray;
    }

    #endregion
}
