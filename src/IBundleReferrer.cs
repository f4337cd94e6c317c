/*
 * Lets an object report whether it refers to a given bundled asset.
 */
using System;
using UnityEngine;

public interface IBundleReferrer
{
    bool HasReferenceTo(UnityEngine.Object BundledObject);
}
