/*
 * Copies the sprite renderer's current sprite into the sprite mask every frame, so the mask shape
 * always matches the displayed sprite.
 */
using UnityEngine;

namespace Map.Doodads
{
	public class AnimatedSpriteMask : MonoBehaviour
	{
		private SpriteRenderer _spriteRenderer;
		private SpriteMask _spriteMask;

		private void Awake()
		{
			_spriteRenderer = GetComponent<SpriteRenderer>();
			_spriteMask = GetComponent<SpriteMask>();
		}

		private void Update()
		{
			_spriteMask.sprite = _spriteRenderer.sprite;
		}
	}
}
