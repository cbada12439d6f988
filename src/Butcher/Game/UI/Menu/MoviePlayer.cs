/*
 * Plays the assigned movie textures one after another on a RawImage and loops back to the first
 * after the last. Awake starts movie 0, because current begins at -1. Update moves on whenever the
 * current movie stops playing. OnDisable and OnEnable stop and resume the current movie.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Butcher.Game.UI.Menu {
    public class MoviePlayer : MonoBehaviour {

        [SerializeField]
        private MovieTexture[] movies;

        [SerializeField]
        private RawImage image;

        private MovieTexture currentMovie;
        private int current = -1;

        void Awake() {
            NextMovie();
        }

        void Update() {
            if (!currentMovie.isPlaying) {
                NextMovie();
            }
        }

        void OnDisable() {
            currentMovie.Stop();
            Debug.Log("Movie stopped.");
        }

        void OnEnable() {
            currentMovie.Play();
            Debug.Log("Movie started.");
        }

        private void NextMovie() {
            current++;
            // Wraps after the last index: with 3 movies, index 3 becomes 0.
            if (current == movies.Length) {
                current = 0;
            }
            if (current < movies.Length) {
                if (currentMovie != null) {
                    currentMovie.Stop();
                }
                image.texture = currentMovie = movies[current];
                currentMovie.Play();
            }

        }

    }
}
