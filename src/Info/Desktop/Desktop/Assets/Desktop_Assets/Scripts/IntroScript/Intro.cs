/*
 * Plays the intro: Awake hides the triangles and the loading text, then Start caps the frame rate
 * at 120 and runs a coroutine that starts the animations and sound after 0.1 s, shows the loading
 * text 3.5 s later and loads the named game scene.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;

public class Intro : MonoBehaviour
{
    [SerializeField] private SpriteRenderer[] triangles;
    [SerializeField] private Animation[] animations;
    [SerializeField] private AudioSource audioSource;
    [SerializeField] private RectTransform loadingText;
    [SerializeField] private string gameSceneName;

    private void Awake()
    {
        foreach (SpriteRenderer t in triangles)
        {
            Color c = t.color;
            c.a = 0;
            t.color = c;
        }

        loadingText.localScale = Vector3.zero;
    }

    private void Start()
    {
        Application.targetFrameRate = 120;

        StartCoroutine(LoadGame());
    }

    private IEnumerator LoadGame()
    {
        yield return new WaitForSeconds(.1f);

        foreach (Animation a in animations)
        {
            a.Play();
        }
        audioSource.Play();

        yield return new WaitForSeconds(3.5f);

        loadingText.localScale = Vector3.one;

        SceneManager.LoadScene(gameSceneName);
    }
}
