/*
 * Contracts that sprites implement for collision checks, deletion marking and key-grouped
 * visibility.
 */
using SdlDotNet.Graphics.Sprites;

namespace OneOfAKind
{
	interface Collidable
	{
		bool Colliding();
	}

	interface Deletable
	{
		bool ShouldDelete();
		void MarkForDeletion();
	}

	interface Disappearable
	{
		string DisappearKey();
		bool IsVisible();
		void SetVisible(bool visible);
	}
}
