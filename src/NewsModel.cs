/*
 * Serializable news item data: an id, start and end values, three header slots of name, sprite and
 * height, and a call to action.
 */
using System;
using UnityEngine;

[Serializable]
public class NewsModel
{
    public Int16 Id;
    public Int64 StartDate;
    public Int64 EndDate;

    public String Header1Name;
    public Sprite Header1;
    public float Header1Height;

    public String Header2Name;
    public Sprite Header2;
    public float Header2Height;

    public String Header3Name;
    public Sprite Header3;
    public float Header3Height;


    public ValnoDor.News.CallToAction CallToAction;
}
