/*
 * Covers one cell of a randomly obscured peg grid until a non-dummy ball hits it. The cell is then
 * revealed: its collider is turned off, the background sprite is shown on a background sorting
 * layer, and the owning grid is told. Init must supply the grid and the cell's coordinates before
 * any reveal, because RevealCell and PegTypeChanged both call back into that grid. A hit on a cell
 * with an assigned peg is passed to that peg first.
 */
using UnityEngine;
using UnityEngine.Rendering;

namespace Battle.PegBehaviour
{
    public class PegGridObscurer : MonoBehaviour
    {
        public Sprite backgroundSprite;
        public Peg assignedPeg;
        private Collider2D _collider;
        private SpriteRenderer _renderer;
        private RandomObscuredPegGrid _pegGrid;
        private int _x;
        private int _y;
        private bool _isRevealed;
        private RandomObscuredPegGrid.CellPegType _revealedPegType;

        public RandomObscuredPegGrid.CellPegType revealedPegType { get { return _revealedPegType; } }
        public bool isRevealed { get { return _isRevealed; } }

        private void Awake()
        {
            _collider = GetComponent<Collider2D>();
            _renderer = GetComponent<SpriteRenderer>();
        }

        public void Init(RandomObscuredPegGrid grid, int x, int y)
        {
            _pegGrid = grid;
            _x = x;
            _y = y;
        }

        private void OnCollisionEnter2D(Collision2D collision)
        {
            // Only balls call collisions on peg board layer
            PachinkoBall ball = collision.collider.GetComponent<PachinkoBall>();
            // Non-ball colliders and dummy balls are ignored, so they never reveal a cell.
            if (ball == null || ball.IsDummy) return;

            if (assignedPeg) // Send collider event to confirmed peg to trigger effects, etc.
            {
                assignedPeg.DoPegCollision(collision.collider.GetComponent<PachinkoBall>(), Peg.CollisionType.COLLIDER);
            }

            RevealCell();
        }

        public void RevealCell()
        {
            _isRevealed = true;
            _collider.enabled = false; // Must disable collider, else collide OnCollisionEnter() events will be called every frame
            _renderer.sprite = backgroundSprite;
            // After this the cell draws on the PegBoardBg layer at order 5, behind whatever that
            // sorting setup puts in front.
            _renderer.sortingLayerID = SortingLayer.NameToID("PegBoardBg");
            _renderer.sortingOrder = 5;
            _pegGrid.HandlePoppedGridCell(this, _x, _y, true);
        }

        public void SetRevealedCellColour(RandomObscuredPegGrid.CellPegType pegType, Color color)
        {
            // The type and colour are stored only once the cell is revealed; earlier calls change
            // nothing.
            if (_isRevealed)
            {
                _revealedPegType = pegType;
                _renderer.color = color;
            }
        }

        public void PegTypeChanged(Peg.PegType pegType)
        {
            // RESET and CRIT changes make the grid recheck every cell of the matching type. Every
            // change, of any type, also reports this cell to the grid again.
            if (pegType == Peg.PegType.RESET)
            {
                _pegGrid.RecheckAllCellsOfPegType(RandomObscuredPegGrid.CellPegType.Refresh);
            }
            else if (pegType == Peg.PegType.CRIT)
            {
                _pegGrid.RecheckAllCellsOfPegType(RandomObscuredPegGrid.CellPegType.Crit);
            }

            _pegGrid.HandlePoppedGridCell(this, _x, _y, true);
        }
    }
}
