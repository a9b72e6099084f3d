/*
 * Finds a clip by name in an array, ignoring case. Returns the first match, or null when the array
 * is null, empty or has no match.
 */
using System;
using System.Linq;
using UnityEngine;

namespace LanviMex.Utils
{
    public static class MediaExtensions
    {

        public static AudioClip GetByName(this AudioClip[] clips, string name)
        {
            if (clips == null || clips.Length == 0)
                return null;

            // Both names are lowercased, so "Hit" matches "hit".
            var searchResults = clips.Where(o => o.name.ToLower() == name.ToLower());
            AudioClip clip = searchResults.FirstOrDefault();
            return clip;
        }
        
		public static AnimationClip GetByName(this AnimationClip[] clips, string name) {
			if (clips == null || clips.Length == 0)
				return null;
				
			var searchResults = clips.Where(o => o.name.ToLower() == name.ToLower());
			AnimationClip clip = searchResults.FirstOrDefault();
			return clip;
		}



    }
}
