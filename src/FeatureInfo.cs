/*
 * Holds a greeting and a mod category number as one serializable record.
 */
using System;

[Serializable]
public class FeatureInfo
{
    public string greeting;
    public int mod_category;
}
