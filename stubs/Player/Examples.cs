// Part of the player stand-in: the `example` command. The texture helpers, FixAspect,
// SurroundBoxCollider and the Basic Motions behaviours have no caller in the game, so this calls
// each on small input it makes and prints the result.
using System.Linq;
using GalriDex;
using UnityEngine;
using UnityEngine.UI;
using static Player.Build;

namespace Player
{
    public static class Examples
    {
        static string Pixels(Texture2D t) => $"{t.width}x{t.height} " + string.Join(" ", t.GetPixels32().Select(p => $"({p.r},{p.g},{p.b},{p.a})"));

        public static void Run()
        {
            // テクスチャ: 4x2, 下の行 赤 緑 青 白, 上の行 黒 黄 シアン マゼンタ
            var source = new Texture2D(4, 2);
            source.SetPixels32(new Color32[]
            {
                new Color32(255, 0, 0, 255), new Color32(0, 255, 0, 255), new Color32(0, 0, 255, 255), new Color32(255, 255, 255, 255),
                new Color32(0, 0, 0, 255), new Color32(255, 255, 0, 255), new Color32(0, 255, 255, 255), new Color32(255, 0, 255, 255),
            });
            Debug.Log("source           " + Pixels(source));
            Debug.Log("ToTexture2D      " + Pixels(source.ToTexture2D()));
            Debug.Log("ScaleTexture 8x2 " + Pixels(TextureExtensions.ScaleTexture(source, 8, 2)));
            Debug.Log("BakingResize 2x1 in 4x2 " + Pixels(TextureExtensions.BakingResizeTex2D(source, 4, 2, 2, 1)));

            // FixAspect: 200x100 のテクスチャを 100x100 の枠へ
            var box = Ui("ExampleBox");
            ((RectTransform)box.transform).sizeDelta = new Vector2(100, 100);
            var image = Ui("ExampleImage", box).With<RawImage>();
            image.rectTransform.anchorMin = Vector2.zero;
            image.rectTransform.anchorMax = Vector2.one;
            image.rectTransform.sizeDelta = Vector2.zero;
            image.texture = new Texture2D(200, 100);
            Debug.Log($"FixAspect 200x100 in 100x100: size {image.FixAspect(image.rectTransform.rect.size)}, sizeDelta {image.rectTransform.sizeDelta}");

            // SurroundBoxCollider: 子の箱 2つ (1つは無効) を持つモデル
            var model = Go("ExampleModel");
            model.transform.position = new Vector3(5, 0, 0);
            model.transform.rotation = Quaternion.Euler(0, 45, 0);
            Mesh("Box1", model).transform.localPosition = new Vector3(-1, 0, 0);
            Mesh("Box2", model).transform.localPosition = new Vector3(2, 1, 0);
            var off = Mesh("Box3", model);
            off.transform.localPosition = new Vector3(10, 0, 0);
            off.GetComponent<Renderer>().enabled = false;
            model.With<SurroundBoxCollider>();
            PlayerLoop.Step(Host.Frame);
            var collider = model.GetComponent<BoxCollider>();
            Debug.Log($"SurroundBoxCollider: center {collider.center}, size {collider.size}, model back at {model.transform.position}");

            // Basic Motions: 親にコントローラー、状態に Remover と Changer
            var character = Go("ExampleCharacter").With<BasicMotionsCharacterController>();
            var remover = new BasicMotionsAnimatorParameterRemover();
            Set(remover, "removeParameter", "isJump");
            var intRemover = new BasicMotionsAnimatorParameterRemover();
            Set(intRemover, "removeParameter", "moveState");
            Set(intRemover, "isInteger", true);
            var changer = new BasicMotionsAnimatorStateChanger();
            Set(changer, "newState", CharacterState.Walk);
            var jump = State("Jump", 1f, "Move");
            jump.behaviours.Add(remover);
            var move = State("Move");
            move.behaviours.Add(intRemover);
            move.behaviours.Add(changer);
            var animator = Animator(Go("ExampleAnimator", character.gameObject), new[] { State("Idle"), jump, move }, OnBool("Idle", "isJump", true, "Jump"));
            animator.SetBool("isJump", true);
            animator.SetInteger("moveState", 2);
            PlayerLoop.Step(Host.Frame);
            Debug.Log($"ParameterRemover (bool): state {animator.CurrentState}, isJump {animator.GetBool("isJump")}");
            for (int i = 0; i < 90; i++) PlayerLoop.Step(Host.Frame);
            Debug.Log($"ParameterRemover (int): state {animator.CurrentState}, moveState {animator.GetInteger("moveState")}; StateChanger: controller {character.state}");

            var input = new InputSent { movement = new Vector2(1, 0.5f), turn = 0.3f, jump = true, walk = true, sprint = true };
            input.Clear();
            Debug.Log($"InputSent.Clear: movement {input.movement}, turn {input.turn}, jump {input.jump}, walk {input.walk}, sprint {input.sprint}");

            foreach (var go in new[] { box, model, character.gameObject }) Object.Destroy(go);
            PlayerLoop.Step(Host.Frame);
        }
    }
}
