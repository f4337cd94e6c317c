/*
 * A card info that adds a portrait texture.
 */
using UnityEngine;

public class CardInfoCredits : CardInfo
{
    public Texture2D PortraitTexture;
}
