using System;

namespace NorreZo
{
    // Saved with the profile (AppProfile.EqualizerUserSettings, Carts, CartWalls); the screens that
    // fill them are not part of this program.
    [Serializable]
    public class EqPreset
    {
    }

    [Serializable]
    public class Cart
    {
    }

    [Serializable]
    public class CartWall
    {
    }
}
