/*
 * Builds a grid of covering cells over the area of the object's sprite, hides randomly chosen pegs
 * under some of them, and colours each uncovered cell by the most important peg still hidden next
 * to it. Start reads the cell size and, outside dummies, calls CreatePegs, which fills _pegGrid,
 * places the pegs and registers them with a BattleController when one is found.
 * HandlePoppedGridCell is the entry point when a cell is uncovered; RecheckAllCellsOfPegType
 * recomputes cells showing one type.
 */
using System.Collections.Generic;
using UnityEngine;
using Random = System.Random;

namespace Battle.PegBehaviour
{
public class RandomObscuredPegGrid : NonDummyPegboardBehaviour
{
    [Header("Peg Spawning Details")]
    public Peg[] pegPrefabs;
    public int[] pegTypeCounts;
    public PegGridObscurer pegGridObscurerPrefab;

    [Header("Configuration")]
    public int numCollisionRetries = 3;

    public enum CellPegType
    {
        None,
        Peg,
        Bomb,
        Rigged,
        Crit,
        Refresh
    }

    /// <summary>
    /// Indexed [x, y], with x counting columns from the left and y rows from the bottom; stays null
    /// on dummies, whose grid size stays 0.
    /// </summary>
    private PegGridObscurer[,] _pegGrid;
    private float _cellSize = 1f;

    private SpriteRenderer _spriteRenderer;

    private Vector2 _bottomLeft;
    private int _gridWidth;
    private int _gridHeight;

    /// <summary>
    /// Colours for revealed cells, one per CellPegType, chosen by GetColorForGridCell.
    /// </summary>
    public Color adjacentRefreshColor = Color.green;
    public Color adjacentRiggedColor = Color.red;
    public Color adjacentCritColor = Color.yellow;
    public Color adjacentBombColor = Color.black;
    public Color adjacentPegColor = Color.white;
    public Color nothingAdjacentColor = Color.white;

    // Start is called before the first frame update
    void Start()
    {
        _spriteRenderer = GetComponent<SpriteRenderer>();
        // The sprite only sets the grid's size and is hidden once that is read; the aim preview's
        // copy has had its renderers removed.
        if (_spriteRenderer != null) _spriteRenderer.enabled = false;

        // Cells are treated as squares, so the collider's width sets both cell dimensions.
        _cellSize = pegGridObscurerPrefab.GetComponentInChildren<BoxCollider2D>().size.x;
            
        if (!isDummy)
            CreatePegs();
    }

    void CreatePegs()
    {
        // Rounds the sprite size to whole cells, e.g. a 5.4 by 3.6 sprite with 1-unit cells gives
        // a 5 by 4 grid.
        _gridWidth = Mathf.RoundToInt(_spriteRenderer.bounds.size.x/_cellSize);
        _gridHeight = Mathf.RoundToInt(_spriteRenderer.bounds.size.y/_cellSize);
        
        _pegGrid = new PegGridObscurer[_gridWidth, _gridHeight];
            
        // Takes the bottom-left corner as half the sprite size back from the object's position.
        _bottomLeft = transform.position - _spriteRenderer.bounds.size * 0.5f;

        for (int x = 0; x < _gridWidth; x++)
        {
            for (int j = 0; j < _gridHeight; j++)
            {
                // Centres each cell half a cell in from the bottom-left corner; pegs later use the
                // same formula, so they land on cell centres.
                var spawnPos = _bottomLeft + new Vector2((x * _cellSize) + (_cellSize / 2f), ( j * _cellSize) + (_cellSize / 2f));
                var grid = Instantiate(pegGridObscurerPrefab, spawnPos, Quaternion.identity);
                grid.transform.parent = transform;
                grid.Init(this, x, j);
                _pegGrid[x, j] = grid;
            }
        }

        var spawnedPegs = new List<Peg>();
        var spawnedBombs = new List<Bomb>();
        for (int i = 0; i < pegPrefabs.Length; i++)
        {
            for (int j = 0; j < pegTypeCounts[i]; j++)
            {
                // Each peg gets numCollisionRetries random picks; if all land on occupied cells it
                // is skipped, so fewer pegs than pegTypeCounts can appear. pegTypeCounts needs an
                // entry for every prefab.
                for (int k = 0; k < numCollisionRetries; k++)
                {
                    var x = UnityEngine.Random.Range(0, _gridWidth);
                    var y = UnityEngine.Random.Range(0, _gridHeight);

                    if (_pegGrid[x,y].assignedPeg == null)
                    {
                        var pos = _bottomLeft + new Vector2((x + 0.5f) * _cellSize, (y + 0.5f) * _cellSize);
                        var newPeg = Instantiate(pegPrefabs[i], pos, Quaternion.identity);
                        newPeg.transform.parent = _pegGrid[x, y].transform;
                        // Bombs go to the peg manager's bomb list, everything else to the battle's
                        // peg list.
                        if (newPeg is Bomb)
                        {
                            spawnedBombs.Add(newPeg as Bomb);
                        }
                        else
                        {
                            spawnedPegs.Add(newPeg);
                        }
                        _pegGrid[x, y].assignedPeg = newPeg;
                        break;
                    }
                }
            }
        }

        // Registration happens only in play mode and only if a BattleController exists; otherwise
        // the pegs stay unregistered.
        if (Application.IsPlaying(gameObject))
        {
            var bc = FindObjectOfType<BattleController>();
            if (bc != null)
            {
                bc.AddPegs(spawnedPegs);
                bc.pegManager.AddBombs(spawnedBombs);
            }
        }

    }

    public void HandlePoppedGridCell(PegGridObscurer cell, int x, int y, bool updateNeighbours = true)
    {
        //refresh > crit > rigged > bomb > peg > nothing
        CellPegType highestPriNeighbour = CellPegType.None;
        // Scans the up to eight neighbours inside the grid. Revealed neighbours are not counted,
        // and when updateNeighbours is set each is recomputed once with updateNeighbours false, so
        // this never recurses further.
        for (int i = -1; i < 2; i++)
        {
            int xTarget = x + i;
            if (xTarget < 0 || xTarget >= _gridWidth) continue;
            for (int j = -1; j < 2; j++)
            {
                int yTarget = y + j;
                if (yTarget < 0 || yTarget >= _gridHeight) continue;
                if (i == 0 && j == 0) continue;

                var neighbour = _pegGrid[xTarget, yTarget];
                if (neighbour.isRevealed)
                {
                    if (updateNeighbours) HandlePoppedGridCell(neighbour, xTarget,yTarget,false);
                    continue;
                }

                var neighbourPeg = _pegGrid[xTarget, yTarget].assignedPeg;
                if (neighbourPeg == null) continue;

                // Takes the highest enum value seen, since CellPegType is declared in priority
                // order; e.g. a hidden regular peg and a hidden rigged bomb give Rigged. Peg types
                // without a case add nothing.
                switch(neighbourPeg.pegType)
                {

                    case Peg.PegType.BOMB:
                        var bomb = (Bomb)neighbourPeg;
                        if (bomb.isRigged) highestPriNeighbour = (CellPegType)Mathf.Max((int)CellPegType.Rigged, (int)highestPriNeighbour);
                        else highestPriNeighbour = (CellPegType)Mathf.Max((int)CellPegType.Bomb, (int)highestPriNeighbour);
                        break;
                    case Peg.PegType.REGULAR:
                        highestPriNeighbour = (CellPegType)Mathf.Max((int)CellPegType.Peg, (int)highestPriNeighbour);
                        break;
                    case Peg.PegType.CRIT:
                        highestPriNeighbour = (CellPegType)Mathf.Max((int)CellPegType.Crit, (int)highestPriNeighbour);     
                        break;
                    case Peg.PegType.RESET:
                        highestPriNeighbour = (CellPegType)Mathf.Max((int)CellPegType.Refresh, (int)highestPriNeighbour);
                        break;
                }
            }
        }

        // Only neighbours with no peg are revealed here; cells holding pegs stay covered.
        if (highestPriNeighbour == CellPegType.None)
        {
            //reveal everything around us as we have no peg neighbours
            for (int i = -1; i < 2; i++)
            {
                int xTarget = x + i;
                if (xTarget < 0 || xTarget >= _gridWidth) continue;

                for (int j = -1; j < 2; j++)
                {
                    int yTarget = y + j;
                    if (yTarget < 0 || yTarget >= _gridHeight) continue;
                    if (xTarget == x && yTarget == y) continue;

                    var neighbour = _pegGrid[xTarget, yTarget];
                    if (neighbour.isRevealed) continue;
                    if (neighbour.assignedPeg == null) neighbour.RevealCell();
                }
            }
        }


        RecolourGridCell(cell, highestPriNeighbour);

    }

    private void RecolourGridCell(PegGridObscurer cell, CellPegType highestPriNeighbour)
    {
        cell.SetRevealedCellColour(highestPriNeighbour, GetColorForGridCell(highestPriNeighbour));

    }

    private Color GetColorForGridCell(CellPegType cellType)
    {
        switch (cellType)
        {
            case CellPegType.Refresh:
                return adjacentRefreshColor;
            case CellPegType.Rigged:
                return adjacentRiggedColor;
            case CellPegType.Crit:
                return adjacentCritColor;
            case CellPegType.Bomb:
                return adjacentBombColor;
            case CellPegType.Peg:
                return adjacentPegColor;
            case CellPegType.None:
                return nothingAdjacentColor;
        }

        // Reached only for values outside the declared enum.
        return Color.white;
    }

    /// <summary>
    /// Recomputes the colour of every revealed cell whose recorded type matches, without touching
    /// neighbours; with no grid built the loops run zero times.
    /// </summary>
    public void RecheckAllCellsOfPegType(CellPegType cellPegType)
    {
        for (int i = 0; i < _gridWidth; i++)
        {
            for (int j = 0; j < _gridHeight; j++)
            {
                if (_pegGrid[i, j].isRevealed && _pegGrid[i, j].revealedPegType == cellPegType)
                    HandlePoppedGridCell(_pegGrid[i, j], i, j, false);
            }
        }
    }



}
}
