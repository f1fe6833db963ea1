/*
 * Shows the movie for the current language on this object's renderer and falls back to the first
 * list entry; it refreshes on Start and on each OnEnable.
 */
using System;
using System.Collections.Generic;
using UnityEngine;


[RequireComponent(typeof(MeshRenderer))]
public class LocalizedMovieTexture : LocalizedThing
{
    [Serializable]
    public class LocalizedMovie
    {
        public LanguageCode Language;
        public MovieTexture Movie;
    }

    [SerializeField]
    private List<LocalizedMovie> Movies;

    public void Start()
    {
        this.RefreshLocalization();
    }

    public void OnEnable()
    {
        this.RefreshLocalization();
    }

    public override void RefreshLocalization()
    {
        var lm = Movies.Find(x => x.Language == Language.CurrentLanguage());
        // Movies must hold at least one entry, or this indexing throws.
        if (lm == null) lm = Movies[0];

        GetComponent<Renderer>().material.mainTexture = lm.Movie;
    }
}
