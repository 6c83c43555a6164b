/*
 * Exercises small components one by one. It covers the dwell button in BarSliderDemo and the
 * texture copy, resample and bake helpers on tiny hand-built textures. It also covers
 * RawImage.FixAspect inside a 100 by 100 box, SurroundBoxCollider on a hand-built model, and the
 * output printed by the "example" command. The texture and FixAspect tests need no scene. The
 * others start one first so that Run can advance time.
 */
using System.Linq;
using GalriDex;
using Player;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
    /// <summary>Dwell button, texture helpers, FixAspect, SurroundBoxCollider and the Basic Motions behaviours.</summary>
    public class HelperTests : Play
    {
        /// <summary>
        /// Counts over all output printed so far, so the expected counts below are cumulative.
        /// </summary>
        static int Pushes => PlayerLoop.Output.Count(l => l == "Dwell Button Pushed.");

        [Fact]
        public void A_dwell_clicks_once_an_early_exit_does_not_and_loop_mode_clicks_again()
        {
            Start("BarSliderDemo");
            // After one second of hover the slider is full (to two decimals) but nothing has fired
            // yet.
            Run("enter DwellButton", "wait 1");
            Assert.Equal(1f, Find("Slider").GetComponent<Slider>().value, 2);
            Run("exit DwellButton");
            // Exiting resets the slider to 0, and the following two seconds show the early exit
            // cancelled the push.
            Assert.Equal(0f, Find("Slider").GetComponent<Slider>().value);
            Run("wait 2");
            Assert.Equal(0, Pushes);

            // A full dwell fires once; without loop mode, staying inside for three more seconds
            // adds no second push.
            Run("enter DwellButton", "wait 1.6", "wait 3");
            Assert.Equal(1, Pushes);

            Find("DwellButton").GetComponent<BarSlider.BarSlider>().isLoop = true;
            // With isLoop set, 3.1 seconds inside adds two more pushes, taking the count from 1 to
            // 3.
            Run("enter DwellButton", "wait 3.1");
            Assert.Equal(3, Pushes);
        }

        static Texture2D Texture(int width, int height, params Color32[] pixels)
        {
            var t = new Texture2D(width, height);
            // SetPixels32 fills rows from the bottom-left, so Texture(2, 1, Red, Blue) puts Red at
            // x 0.
            t.SetPixels32(pixels);
            return t;
        }

        static readonly Color32 Red = new Color32(255, 0, 0, 255), Blue = new Color32(0, 0, 255, 255), Clear = new Color32(0, 0, 0, 0);

        [Fact]
        public void Texture_helpers_copy_resample_and_centre()
        {
            var source = Texture(2, 1, Red, Blue);
            Assert.Equal(new[] { Red, Blue }, source.ToTexture2D().GetPixels32());

            var mid = new Color32(128, 0, 128, 255);
            // Resampling two pixels to four gives mid, the half mix (128, 0, 128) of Red and Blue,
            // at indices 0 and 2, and the source colours at 1 and 3.
            Assert.Equal(new[] { mid, Red, mid, Blue }, TextureExtensions.ScaleTexture(source, 4, 1).GetPixels32());

            var baked = TextureExtensions.BakingResizeTex2D(Texture(2, 2, Red, Red, Blue, Blue), 4, 4, 2, 2);
            // A 2 by 2 texture baked at 2 by 2 into a 4 by 4 canvas sits in the centre: the inner
            // pixels hold the Red bottom row and the Blue top row, and the twelve outer pixels are
            // transparent.
            Assert.Equal(new[] { Clear, Clear, Clear, Clear, Clear, Red, Red, Clear, Clear, Blue, Blue, Clear, Clear, Clear, Clear, Clear }, baked.GetPixels32());
        }

        [Fact]
        public void FixAspect_fits_the_texture_inside_the_box()
        {
            var box = new GameObject("Box", typeof(RectTransform));
            ((RectTransform)box.transform).sizeDelta = new Vector2(100, 100);
            var imageObject = new GameObject("Image", typeof(RectTransform));
            imageObject.transform.SetParent(box.transform, false);
            var image = imageObject.AddComponent<RawImage>();
            image.texture = new Texture2D(200, 100);
            // A 200 by 100 texture in the 100 by 100 box is bounded by width, so height is 100 ·
            // 100 / 200 = 50.
            image.FixAspect();
            Assert.Equal((100f, 50f), (image.rectTransform.rect.size.x, image.rectTransform.rect.size.y));

            image.rectTransform.anchorMin = Vector2.zero;
            image.rectTransform.anchorMax = Vector2.one;
            image.texture = new Texture2D(100, 400);
            // The 100 by 400 texture is bounded by height instead, so width is 100 · 100 / 400 =
            // 25.
            var size = image.FixAspect(new Vector2(100, 100));
            Assert.Equal((25f, 100f), (size.x, size.y));
            // With anchors stretched to the parent, sizeDelta is relative to the parent's size: 25
            // − 100 = −75 in x and 100 − 100 = 0 in y.
            Assert.Equal((-75f, 0f), (image.rectTransform.sizeDelta.x, image.rectTransform.sizeDelta.y));
        }

        [Fact]
        public void The_surrounding_collider_encloses_the_enabled_child_boxes()
        {
            Start("Title");
            var model = new GameObject("Model");
            model.transform.position = new Vector3(5, 0, 0);
            // Two enabled boxes at local x −1 and 2, plus one at x 9 whose renderer is disabled
            // and must be left out.
            foreach (var (x, y, on) in new[] { (-1f, 0f, true), (2f, 1f, true), (9f, 0f, false) })
            {
                var child = new GameObject("Box");
                child.transform.SetParent(model.transform, false);
                child.transform.localPosition = new Vector3(x, y, 0);
                child.AddComponent<MeshRenderer>().enabled = on;
            }
            model.AddComponent<SurroundBoxCollider>();
            Run("wait 0.02");
            var collider = model.GetComponent<BoxCollider>();
            // Expected centre and size: x runs from −1 to 2 (centre 0.5, size 3 + 1 = 4) and y
            // from 0 to 1 (centre 0.5, size 2), with depth 1.
            Assert.Equal(new Vector3(0.5f, 0.5f, 0), collider.center);
            Assert.Equal(new Vector3(4, 2, 1), collider.size);
            // The model keeps its position; the collider's centre is local to it.
            Assert.Equal(new Vector3(5, 0, 0), model.transform.position);
        }

        [Fact]
        public void The_example_runs_the_basic_motions_behaviours_and_input_clear()
        {
            Start("Title");
            // Each expected line is matched whole, and no line may start with [Exception].
            Run("example");
            Assert.Contains("ParameterRemover (bool): state Jump, isJump False", PlayerLoop.Output);
            Assert.Contains("ParameterRemover (int): state Move, moveState 0; StateChanger: controller Walk", PlayerLoop.Output);
            Assert.Contains("InputSent.Clear: movement (0.00, 0.00), turn 0, jump False, walk False, sprint False", PlayerLoop.Output);
            Assert.DoesNotContain(PlayerLoop.Output, l => l.StartsWith("[Exception]"));
        }
    }
}
