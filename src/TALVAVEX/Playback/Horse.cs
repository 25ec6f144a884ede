/*
 * Drives the scene object for one horse from its HRHorse data: it shows either the full horse mesh
 * or a flat chip, toggles a coloured trail and blob, and sets animator speeds. Start links the
 * HRHorse back to this GameObject through referenceHorse, InitialiseGraphics textures the rug,
 * silk head, chip and jockey number from NSWGUI arrays indexed by draw number, and Update pins the
 * child parts to fixed local offsets every frame.
 */
using UnityEngine;
using UnityEngine.UI;
using Cymevik.Utility;
using System;
using TALVAVEX.Utility;
using TALVAVEX.IXTEZO.UI;
using TALVAVEX.Default;

namespace TALVAVEX.Playback
{
    public class Horse : MonoBehaviour
    {
        public TrailRenderer trail;
        public GameObject blob;
        public Texture2D silk;
        public GameObject Chip;
        public GameObject horseMesh;

        public SkinnedMeshRenderer skin;
        public SkinnedMeshRenderer horseRug;
        public SkinnedMeshRenderer jockey;
        public SilkHead silkObject;

        public PlaybackController.Orientation orientation;
        public MeshRenderer sign;

        /// <summary>
        /// The setter recolours the trail with raceColor every time, so dataHorse must be set
        /// before it is used; showBlob has the same need.
        /// </summary>
        public bool showTrail
        {
            get
            {
                return trail.enabled;
            }
            set
            {
                trail.materials[0].SetColor("_Color", dataHorse.info.raceColor);
                trail.enabled = value;
            }
        }
        public bool showBlob
        {
            get
            {
                return blob.activeInHierarchy;
            }
            set
            {
                Color C = dataHorse.info.raceColor;
                // The blob uses raceColor at half opacity.
                C.a = 0.5f;
                blob.GetComponent<Renderer>().materials[0].SetColor("_Color", C);
                blob.SetActive(value);
            }
        }
        /// <summary>
        /// showSilk only stores the flag; nothing here reacts to it.
        /// </summary>
        public bool _showSilk;
        public bool showSilk
        {
            get
            {
                return _showSilk;
            }
            set
            {
                _showSilk = value;
            }
        }

        public int number
        {
            get { return dataHorse.info.drawNumber; }
        }
        public HRHorse dataHorse;
        public Animator horseAnimator;
        public Animator jockeyAnimator;
        public bool _chipMode;
        /// <summary>
        /// Exactly one of Chip and horseMesh is active afterwards; StartUp and SetSpeed leave the
        /// animators alone while the chip shows.
        /// </summary>
        public bool chipMode {
            get { return _chipMode; }
            set
            {
                _chipMode = value;
                if (value)
                {
                    Chip.SetActive(true);
                    horseMesh.SetActive(false);
                }
                else
                {
                    Chip.SetActive(false);
                    horseMesh.SetActive(true);
                }
            }
        }

        /// <summary>
        /// Editor gizmos in PlaybackController's space: start and start-plus samples as white and
        /// red spheres, realStartPosition in whichever colour was set last, and up to the first
        /// 1000 path segments alternating red and yellow. Any failure, such as data not yet filled
        /// in, is swallowed.
        /// </summary>
        public void OnDrawGizmos()
        {
            try
            {

                try
                {
                    Gizmos.color = Color.white;
                    Gizmos.DrawSphere(PlaybackController.INSTANCE.gameObject.transform.TransformPoint(dataHorse.start_posData.data.position), .5f);
                    Gizmos.color = Color.red;
                    Gizmos.DrawSphere(PlaybackController.INSTANCE.gameObject.transform.TransformPoint(dataHorse.start_plus_posData.data.position), .5f);

                }
                catch (System.Exception e)
                {
                    Debug.Log("GIZMO EXCPETION: " + e);
                }
                Gizmos.DrawSphere(PlaybackController.INSTANCE.gameObject.transform.TransformPoint(dataHorse.realStartPosition), .5f);
                for (int i = 0; i < Mathf.Min(1000, dataHorse.positionData.Count - 1); i++)
                {
                    if (i % 2 == 0)
                    {
                        Gizmos.color = Color.red;
                    }
                    else
                    {
                        Gizmos.color = Color.yellow;
                    }
                    Gizmos.DrawLine(PlaybackController.INSTANCE.gameObject.transform.TransformPoint(dataHorse.positionData[i].data.position), PlaybackController.INSTANCE.gameObject.transform.TransformPoint(dataHorse.positionData[i + 1].data.position));
                }
            }
            catch { }
        }

        public float speed
        {
            get
            {
                return horseAnimator.speed;
            }
        }
        public void StartUp(bool inp)
        {
            // Sets the start flag on both animators, only while the full mesh is shown.
            if (horseMesh.activeSelf)
            {
                jockeyAnimator.SetBool("start", inp);
                horseAnimator.SetBool("start", inp);
            }
        }

        public void Start()
        {
            // Links the data back to this GameObject; dataHorse must already be assigned.
            dataHorse.referenceHorse = gameObject;
        }

        public void Stop()
        {
            // Errors such as an unassigned animator are ignored.
            try
            {
                jockeyAnimator.speed = 0;
                horseAnimator.SetBool("stop", true);
            }
            catch { }
        }
        private void Update()
        {
            // Resets child offsets every frame, undoing any other change to their local positions;
            // the blob sits 0.45 along local z and the trail 0.2 up.
            Chip.transform.localPosition = Vector3.zero;
            blob.transform.localPosition = new Vector3(0, 0, 0.45f);
            horseMesh.transform.localPosition = Vector3.zero;
            trail.gameObject.transform.localPosition = new Vector3(0, 0.2f, 0);
        }
        public void InitialiseGraphics()
        {
            // drawNumber is 1-based: draw 1 reads element 0, and a draw number of 0 or past the
            // array length throws.
            horseRug.materials[1].SetTexture("_MainTex", NSWGUI.largeSilks[dataHorse.info.drawNumber - 1]);
            silk = NSWGUI.quadSilks[dataHorse.info.drawNumber - 1];


            silkObject.SetTexture(silk, NSWGUI.Desaturate(dataHorse.info.raceColor));
            Chip.GetComponent<Renderer>().materials[0].SetTexture("_MainTex", silk);
            Chip.GetComponent<Renderer>().materials[0].SetColor("_Color", NSWGUI.Desaturate(dataHorse.info.raceColor));
            jockey.materials[0].SetTexture("_DetailAlbedoMap", NSWGUI.numbers[dataHorse.info.drawNumber - 1]);
            // Going through the property also colours the trail with raceColor.
            showTrail = false;
        }
        public void SetSpeed(float speed)
        {
            // Speeds above 0.125 set the start flag, and any non-zero speed below 0.5, negative
            // included, is raised to 0.5; e.g. 0.2 starts and plays at 0.5, 0.1 plays at 0.5
            // without starting, and 0 is passed on as 0.
            if (speed > 0.125f)
            {
                StartUp(true);
            }
            if (speed != 0 && speed < 0.5f)
            {
                speed = 0.5f;
            }
            if (horseMesh.activeSelf)
            {
                horseAnimator.speed = speed;
                if (jockeyAnimator != null)
                {
                    jockeyAnimator.speed = speed;
                }
            }
        }
    }
}
