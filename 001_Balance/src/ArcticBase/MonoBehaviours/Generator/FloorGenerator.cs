/*
 * Splits a building image into rectangular rooms and returns their corners together with the
 * traced outline of the building. GenerateRoom copies the input image; if the image has no pure
 * green seed pixels, it scales the copy up and thins the dark areas. It then retries in batches:
 * reset the working canvas, place small seed rooms, grow them pixel by pixel until they stop
 * changing, trace the black outline into vertices, and validate the result. If a whole batch
 * fails, the room count drops by one and the batch repeats. Building then packs the rooms and the
 * outline left in the instance fields, scaled back down, so it must come after GenerateRoom.
 * GetZoneShape is a separate static routine that traces the corner points of a white contour.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ArcticBase.Util.Loggers;
using ArcticBase.Util.Math;
using ArcticBase.Util.Unity;
using UnityEngine;
using Object = UnityEngine.Object;

namespace ArcticBase.MonoBehaviours.Generator
{
  /// <summary>
  /// All working state lives in instance fields, so Building reads whatever the last GenerateRoom
  /// left in rooms and buildingShape; if GenerateRoom has not run, rooms is still null and its
  /// foreach throws.
  /// </summary>
  public class FloorGenerator
  {
    /// <summary>
    /// Working copy of the input, used as the untouched image that every attempt resets the canvas
    /// from, and destroyed when GenerateRoom finishes.
    /// </summary>
    private Texture2D buildingWalls;
    /// <summary>
    /// Upscale factor GenerateRoom applies when there are no green seeds; Building divides every
    /// point back down by it with integer division.
    /// </summary>
    private int ImageScale = 2;
    private int PredefinedImageScale = 3;
    /// <summary>
    /// growCorners and growCenters switch GrowRoom into its fallback modes; GenerateRooms sets them
    /// when no room could push a whole wall, and ResetTexture clears them.
    /// </summary>
    private bool growCorners = false;
    private bool growCenters = false;
    /// <summary>
    /// Working canvas holding the outline pixels plus each room's walls in that room's colour;
    /// every free or blocked test during growth reads it.
    /// </summary>
    public Texture2D texture;
    /// <summary>
    /// Written by FindSegments, red where a pixel blocks and green where it is open, and applied in
    /// GenerateRooms; nothing in this class reads it back.
    /// </summary>
    private Texture2D scanTexture;
    /// <summary>
    /// Drives the seed positions in RandomRooms and the tie-breaks in LongWall.
    /// </summary>
    private System.Random random;
    private List<RoomG> rooms;
    /// <summary>
    /// Outline vertices from GetBuildingsShape; Building hands out this same list object, so its
    /// in-place downscale changes this field too.
    /// </summary>
    private List<Vector2Int> buildingShape;
    /// <summary>
    /// Per-pass counters and winners, reset at the start of each GenerateRooms pass.
    /// </summary>
    private int growableRooms;
    private int growableCorners;
    /// <summary>
    /// bigCorner and bigCenter hold the longest corner or center strip length seen so far in the
    /// pass; the two room fields hold the rooms that own those strips.
    /// </summary>
    private int bigCorner;
    private int bigCenter;
    private RoomG bigCornerRoom;
    private RoomG bigCenterRoom;
    /// <summary>
    /// Scratch lists that FindCandidates fills for the room being examined; they are cleared before
    /// each room.
    /// </summary>
    private List<RoomWall> growableWalls;
    private List<RoomWall> cornerSegments;
    private List<RoomWall> segments;
    private List<RoomWall> centerSegments;
    private bool isPredefinedRooms;
    /// <summary>
    /// Pure green marks a seed pixel in the input image; CheckRect also accepts it as free, and
    /// FindSegments paints open scan pixels with it.
    /// </summary>
    private static Color predefinedRoomColor = Color.green;
    /// <summary>
    /// A room with any wall shorter than this fails IsRoomValid.
    /// </summary>
    private int minWallLength = 3;
    /// <summary>
    /// Lowered by one after each batch of failed attempts in GenerateRoom.
    /// </summary>
    private int roomCount = 3;

    /// <summary>
    /// Walks the contour straight until a left turn opens, records each stopping point, then turns
    /// left if it can and right otherwise. It returns those turn points in walk order. Closing the
    /// loop ends normally; revisiting a point or finding no turn logs a fatal error and returns the
    /// points found so far.
    /// </summary>
    public static List<Vector2Int> GetZoneShape(Texture2D buildingTexture)
    {
      var contourTexture = GetContour(buildingTexture);
      // contourTexture is destroyed before each return below.
      var beginPoint = FindBeginPoint(contourTexture);
      // The begin point is the lowest pixel of the leftmost column that holds contour, so heading
      // up (0,1) starts the walk along the outline's left side.
      var dir = new Vector2Int(0, 1);
      var currentPoint = beginPoint;
      // This changes the wrap mode on the caller's texture, and the change stays after return; the
      // contour above was built before it.
      buildingTexture.wrapMode = TextureWrapMode.Clamp;
      var result = new List<Vector2Int>();
      result.Add(beginPoint);

      while (true)
      {
        currentPoint = Move(contourTexture, currentPoint, dir);
        // Returning to the start closes the loop. If the image has no contour, beginPoint is
        // (-1,-1), Move cannot step away from it, and the result is that single point.
        if (currentPoint == beginPoint)
        {
          Object.Destroy(contourTexture);
          return result;
        }

        // This is a linear scan on every step; a revisit of any recorded point other than the
        // start means the walk has entered a loop that will not close.
        if (result.Any(p => p == currentPoint))
        {
          GenLog.Fatal("Can't generate zone shape: cycled");
          break;
        }

        result.Add(currentPoint);
        var nextDir = ChooseDir(contourTexture, currentPoint, dir);
        // ChooseDir hands back the old direction only when neither turn is open, so Move has
        // stopped at a dead end.
        if (dir == nextDir)
        {
          GenLog.Fatal("Can't generate zone shape");
          break;
        }

        dir = nextDir;
      }

      Object.Destroy(contourTexture);
      return result;
    }

    /// <summary>
    /// A pixel stays white only if it is white and touches a non-white pixel among its eight
    /// neighbours; every other pixel gets otherColor. Example: a 5×5 white square on black leaves a
    /// one-pixel ring of 16 white pixels, and its 3×3 interior is cleared.
    /// </summary>
    private static Texture2D GetContour(Texture2D tex)
    {
      var result = new Texture2D(tex.width, tex.height);
      var otherColor = new Color(1, 0.5f, 0.5f, 0);
      for (var x = 0; x < tex.width; x++)
      {
        for (var y = 0; y < tex.height; y++)
        {
          var pixel = tex.GetPixel(x, y);
          if (pixel != Color.white)
          {
            result.SetPixel(x, y, otherColor);
            continue;
          }

          var hasOthers = false;
          for (var i = -1; i <= 1; i++)
          {
            for (var j = -1; j <= 1; j++)
            {
              if ((i == 0) && (j == 0)) continue;

              var p = tex.GetPixel(x + i, y + j);
              if (p == Color.white) continue;

              hasOthers = true;
              break;
            }
          }

          if (hasOthers)
          {
            result.SetPixel(x, y, Color.white);
          }
          else
          {
            result.SetPixel(x, y, otherColor);
          }
        }
      }

      return result;
    }

    /// <summary>
    /// Scans column by column from the bottom up, so the first hit is the lowest white pixel in the
    /// leftmost column that has any white; returns (-1,-1) when there is none.
    /// </summary>
    private static Vector2Int FindBeginPoint(Texture2D tex)
    {
      for (var x = 0; x < tex.width; x++)
      {
        for (var y = 0; y < tex.height; y++)
        {
          var pixel = tex.GetPixel(x, y);
          if (pixel != Color.white) continue;

          return new Vector2Int(x, y);
        }
      }

      return new Vector2Int(-1, -1);
    }

    /// <summary>
    /// Steps along dir while the next pixel is white and stops right after any step where a left
    /// turn is open, because ChooseDir is called with onlyOne. Right turns are never checked here;
    /// the caller's ChooseDir handles them.
    /// </summary>
    private static Vector2Int Move(Texture2D tex, Vector2Int pos, Vector2Int dir)
    {
      var currentPos = pos;
      while (Is(tex, currentPos + dir))
      {
        currentPos = currentPos + dir;
        var newDir = ChooseDir(tex, currentPos, dir, true);
        if (newDir != dir) break;
      }

      return currentPos;
    }

    /// <summary>
    /// Positions outside the texture count as not white, so a walk never leaves the image.
    /// </summary>
    private static bool Is(Texture2D tex, Vector2Int pos)
    {
      if (pos.x < 0) return false;
      if (pos.y < 0) return false;
      if (pos.x >= tex.width) return false;
      if (pos.y >= tex.height) return false;
      return tex.GetPixel(pos.x, pos.y) == Color.white;
    }

    private static Vector2Int ChooseDir(Texture2D tex, Vector2Int pos, Vector2Int oldDir, bool onlyOne = false)
    {
      // (-y, x) is a quarter turn counter-clockwise, so up (0,1) becomes left (-1,0); the (y, -x)
      // below is the clockwise turn, so up becomes right (1,0).
      var newDir = new Vector2Int(-oldDir.y, oldDir.x);
      if (Is(tex, pos + newDir)) return newDir;
      if (onlyOne) return oldDir;
      newDir = new Vector2Int(oldDir.y, -oldDir.x);
      if (Is(tex, pos + newDir)) return newDir;
      return oldDir;
    }

    /// <summary>
    /// On each of the four sides, tests the neighbour on that side and the two diagonal pixels
    /// flanking it against color. It returns that neighbour only when exactly one side matches
    /// fully; otherwise it returns the point itself. Example: only the three pixels below match, so
    /// the result is (x, y-1).
    /// </summary>
    private Vector2Int CheckOnePixel(Vector2Int point, Texture2D buildingTexture, Color color)
    {
      var count = 0;
      var result = point;
      var middle = buildingTexture.GetPixel(point.x, point.y - 1);
      var cornerA = buildingTexture.GetPixel(point.x - 1, point.y - 1);
      var cornerB = buildingTexture.GetPixel(point.x + 1, point.y - 1);
      if ((middle == color) && (point.y > 0) && (cornerA == color) && (cornerB == color))
      {
        result = new Vector2Int(point.x, point.y - 1);
        count++;
      }

      middle = buildingTexture.GetPixel(point.x, point.y + 1);
      cornerA = buildingTexture.GetPixel(point.x - 1, point.y + 1);
      cornerB = buildingTexture.GetPixel(point.x + 1, point.y + 1);
      if ((middle == color) && (point.y > 0) && (cornerA == color) && (cornerB == color))
      {
        result = new Vector2Int(point.x, point.y + 1);
        count++;
      }

      middle = buildingTexture.GetPixel(point.x - 1, point.y);
      cornerA = buildingTexture.GetPixel(point.x - 1, point.y - 1);
      cornerB = buildingTexture.GetPixel(point.x - 1, point.y + 1);
      if ((middle == color) && (point.y > 0) && (cornerA == color) && (cornerB == color))
      {
        result = new Vector2Int(point.x - 1, point.y);
        count++;
      }

      middle = buildingTexture.GetPixel(point.x + 1, point.y);
      cornerA = buildingTexture.GetPixel(point.x + 1, point.y + 1);
      cornerB = buildingTexture.GetPixel(point.x + 1, point.y - 1);
      if ((middle == color) && (point.y > 0) && (cornerA == color) && (cornerB == color))
      {
        result = new Vector2Int(point.x + 1, point.y);
        count++;
      }

      if (count == 1) return result;
      return point;
    }

    /// <summary>
    /// Finds the first black pixel column by column, then alternates vertical and horizontal runs
    /// along black pixels, each run adding one vertex. It stops when the walk lands back on the
    /// start pixel, or logs a fatal error once the vertex count exceeds buildingShapeAttempts. The
    /// list is stored in the field and returned.
    /// </summary>
    private List<Vector2Int> GetBuildingsShape(Texture2D buildingTexture)
    {
      buildingShape = new List<Vector2Int>();

      var startPoint = new Vector2Int();
      var upLeftCornerPoint = new Vector2Int();
      var isFinded = false;

      for (var x = 0; x < buildingWalls.width; x++)
      {
        for (var y = 0; y < buildingWalls.height; y++)
        {
          var pixel = buildingTexture.GetPixel(x, y);
          if (pixel == Color.black)
          {
            startPoint.x = x;
            startPoint.y = y;
            isFinded = true;
            break;
          }
        }

        if (isFinded)
          break;
      }

      // With no black pixel in the image, the walk starts from (0,0).
      upLeftCornerPoint.x = startPoint.x;
      upLeftCornerPoint.y = startPoint.y;

      while (true)
      {
        upLeftCornerPoint = (Vector2Int)VerticalMoving(upLeftCornerPoint, buildingTexture);
        upLeftCornerPoint = (Vector2Int)HorizontalMoving(upLeftCornerPoint, buildingTexture);
        if (upLeftCornerPoint == startPoint ||
            buildingShape.Count > B.gameSettings.WorldGenerationSettings.ArcticBaseConfig.generationSettings
              .buildingShapeAttempts)
          break;
      }

      if (buildingShape.Count > B.gameSettings.WorldGenerationSettings.ArcticBaseConfig.generationSettings
            .buildingShapeAttempts)
      {
        GenLog.Fatal("Invalid building shape");
      }

      return buildingShape;
    }

    /// <summary>
    /// Runs down if the pixel below is black, otherwise up if the pixel above is, and stops on the
    /// last black pixel. The recorded vertex uses pixel-corner coordinates: x gets +1 after an
    /// upward run, and y gets +1 when black continues to the left. Example: a run up from (4,2) to
    /// (4,6), with (3,6) black, records (5,7).
    /// </summary>
    private Vector2 VerticalMoving(Vector2Int curPoint, Texture2D buildingTexture)
    {
      var resultPixel = new Vector2Int();
      bool isComplite = false;
      var tempPixel = buildingTexture.GetPixel(curPoint.x, curPoint.y - 1);
      // Down is tested first, so a pixel with black both above and below always runs down.
      if ((tempPixel == Color.black) && (curPoint.y > 0))
      {
        while (!isComplite)
        {
          tempPixel = buildingTexture.GetPixel(curPoint.x, curPoint.y - 1);
          if ((tempPixel == Color.black) && (curPoint.y > 0))
          {
            curPoint.y = curPoint.y - 1;
          }
          else
          {
            resultPixel.x = curPoint.x;
            isComplite = true;
          }
        }
      }
      else if ((tempPixel = buildingTexture.GetPixel(curPoint.x, curPoint.y + 1)) == Color.black &&
               curPoint.y < buildingTexture.height - 1)
      {
        while (!isComplite)
        {
          tempPixel = buildingTexture.GetPixel(curPoint.x, curPoint.y + 1);
          if ((tempPixel == Color.black) && (curPoint.y < buildingTexture.height - 1))
          {
            curPoint.y = curPoint.y + 1;
          }
          else
          {
            resultPixel.x = curPoint.x + 1;
            isComplite = true;
          }
        }
      }

      tempPixel = buildingTexture.GetPixel(curPoint.x - 1, curPoint.y);
      if ((tempPixel == Color.black) && curPoint.x > 0)
      {
        resultPixel.y = curPoint.y + 1;
      }
      else
      {
        resultPixel.y = curPoint.y;
      }

      buildingShape.Add(resultPixel);
      return curPoint;
    }

    /// <summary>
    /// Mirrors VerticalMoving with left tested first: y gets +1 after a leftward run, and x gets +1
    /// unless black continues below. Example: a run right from (5,7) to (9,7), with (9,6) not
    /// black, records (10,7).
    /// </summary>
    private Vector2 HorizontalMoving(Vector2Int curPoint, Texture2D buildingTexture)
    {
      var resultPixel = new Vector2Int();
      bool isComplite = false;
      var tempPixel = buildingTexture.GetPixel(curPoint.x - 1, curPoint.y);
      if ((tempPixel == Color.black) && (curPoint.x > 0))
      {
        while (!isComplite)
        {
          tempPixel = buildingTexture.GetPixel(curPoint.x - 1, curPoint.y);
          if ((tempPixel == Color.black) && (curPoint.x > 0))
          {
            curPoint.x = curPoint.x - 1;
          }
          else
          {
            resultPixel.y = curPoint.y + 1;
            isComplite = true;
          }
        }
      }
      else if ((tempPixel = buildingTexture.GetPixel(curPoint.x + 1, curPoint.y)) == Color.black &&
               curPoint.x < buildingTexture.width - 1)
      {
        while (!isComplite)
        {
          tempPixel = buildingTexture.GetPixel(curPoint.x + 1, curPoint.y);
          if ((tempPixel == Color.black) && (curPoint.x < buildingTexture.width - 1))
          {
            curPoint.x = curPoint.x + 1;
          }
          else
          {
            resultPixel.y = curPoint.y;
            isComplite = true;
          }
        }
      }

      tempPixel = buildingTexture.GetPixel(curPoint.x, curPoint.y - 1);
      if ((tempPixel == Color.black) && curPoint.y > 0)
      {
        resultPixel.x = curPoint.x;
      }
      else
      {
        resultPixel.x = curPoint.x + 1;
      }

      buildingShape.Add(resultPixel);
      return curPoint;
    }

    /// <summary>
    /// Each wall facing +y or +x moves both of its endpoints one step further out, by editing the
    /// matching corner objects in room.corners. Find returns the stored reference, so the increment
    /// changes the room itself. A corner shared by a top and a right wall gets both shifts. Walls
    /// facing -x or -y are left alone, so those corners use the same +1 offset the outline vertices
    /// get.
    /// </summary>
    private void BindWalls()
    {
      GridVector temp;
      foreach (var r in rooms)
      {
        foreach (var w in r.walls)
        {
          if ((w.outwards.x == 0) && (w.outwards.y > 0))
          {
            temp = r.corners.Find(x => (x.x == w.start.x && x.y == w.start.y));
            temp.y++;
            temp = r.corners.Find(x => (x.x == w.end.x && x.y == w.end.y));
            temp.y++;
          }
          else if ((w.outwards.x > 0) && (w.outwards.y == 0))
          {
            temp = r.corners.Find(x => (x.x == w.start.x && x.y == w.start.y));
            temp.x++;
            temp = r.corners.Find(x => (x.x == w.end.x && x.y == w.end.y));
            temp.x++;
          }
        }
      }
    }

    /// <summary>
    /// Copies each room's corners into new Vector2Int lists and wraps them with the outline. For
    /// generated, non-predefined layouts, every point is integer-divided by ImageScale; for
    /// example, (7,4) becomes (3,2).
    /// </summary>
    public BuildingShape Building()
    {
      var buildingShape = new BuildingShape();
      buildingShape.border = new GridShape();
      // This is the generator's own list, not a copy, so the downscale below rewrites the field as
      // well.
      buildingShape.border.points = this.buildingShape;
      foreach (var room in rooms)
      {
        var shape = new RoomShape();
        shape.building = buildingShape;
        shape.border = new GridShape();
        shape.border.points = new List<Vector2Int>();
        foreach (var p in room.corners)
        {
          shape.border.points.Add(new Vector2Int(p.x, p.y));
        }

        buildingShape.rooms.Add(shape);
      }

      if (!isPredefinedRooms)
      {
        DecreaseBuildingSize(buildingShape);
      }

      return buildingShape;
    }

    private void DecreaseBorder(GridShape shape, int tileCount)
    {
      for (var i = 0; i < shape.points.Count; i++)
      {
        // Integer division truncates, so (5,3) with a factor of 2 becomes (2,1).
        shape.points[i] = new Vector2Int(shape.points[i].x / tileCount, shape.points[i].y / tileCount);
      }
    }

    private void DecreaseBuildingSize(BuildingShape originShape)
    {
      DecreaseBorder(originShape.border, ImageScale);
      for (var i = 0; i < originShape.rooms.Count; i++)
      {
        DecreaseBorder(originShape.rooms[i].border, ImageScale);
      }
    }

    /// <summary>
    /// Paints col onto every non-white pixel that has a white neighbour among its eight. Painted
    /// pixels are no longer white and col is not white, so earlier paints in the scan never change
    /// later decisions; the result depends only on the starting image.
    /// </summary>
    private void Check(Color col, Texture2D tex)
    {
      for (var i = 0; i < tex.width; i++)
      {
        for (var j = 0; j < tex.height; j++)
        {
          var pix = tex.GetPixel(i, j);

          if (pix != Color.white)
          {
            var nextPix = tex.GetPixel(i + 1, j);
            if (nextPix == Color.white)
            {
              tex.SetPixel(i, j, col);
              tex.Apply();
              continue;
            }

            nextPix = tex.GetPixel(i - 1, j);
            if (nextPix == Color.white)
            {
              tex.SetPixel(i, j, col);
              tex.Apply();
              continue;
            }

            nextPix = tex.GetPixel(i + 1, j + 1);
            if (nextPix == Color.white)
            {
              tex.SetPixel(i, j, col);
              tex.Apply();
              continue;
            }

            nextPix = tex.GetPixel(i + 1, j - 1);
            if (nextPix == Color.white)
            {
              tex.SetPixel(i, j, col);
              tex.Apply();
              continue;
            }

            nextPix = tex.GetPixel(i - 1, j - 1);
            if (nextPix == Color.white)
            {
              tex.SetPixel(i, j, col);
              tex.Apply();
              continue;
            }

            nextPix = tex.GetPixel(i - 1, j + 1);
            if (nextPix == Color.white)
            {
              tex.SetPixel(i, j, col);
              tex.Apply();
              continue;
            }

            nextPix = tex.GetPixel(i, j + 1);
            if (nextPix == Color.white)
            {
              tex.SetPixel(i, j, col);
              tex.Apply();
              continue;
            }

            nextPix = tex.GetPixel(i, j - 1);
            if (nextPix == Color.white)
            {
              tex.SetPixel(i, j, col);
              tex.Apply();
            }
          }
        }
      }
    }

    /// <summary>
    /// The one-pixel layer of non-white pixels that borders white becomes white, so dark areas get
    /// one pixel thinner on each side. Pixels that were already pure blue also turn white.
    /// </summary>
    private void ConturFilter(Texture2D tex)
    {
      Check(Color.blue, tex);

      for (var i = 0; i < tex.width; i++)
      {
        for (var j = 0; j < tex.height; j++)
        {
          var pix = tex.GetPixel(i, j);

          if (pix == Color.blue)
          {
            tex.SetPixel(i, j, Color.white);
            tex.Apply();
          }
        }
      }
    }

    /// <summary>
    /// Builds a new texture of the same size with the same pixels, so edits and the later Destroy
    /// never touch the caller's texture.
    /// </summary>
    private Texture2D CopyTexture(Texture2D source)
    {
      var pixels = source.GetPixels32();
      var copy = new Texture2D(source.width, source.height);
      copy.SetPixels32(pixels);
      copy.Apply();
      return copy;
    }

    /// <summary>
    /// Each room count gets up to generatedRoomsAttempts attempts. An attempt resets the canvas,
    /// seeds rooms, grows them, traces the outline and validates the layout. A failed batch lowers
    /// roomCount by one and repeats; for example, 3 rooms becomes 2, then 1. When the count reaches
    /// zero the loop ends, and the last attempt's rooms are left in place.
    /// </summary>
    public void GenerateRoom(System.Random ran, int minWallsLength, int roomsCount, Texture2D walls)
    {
      isPredefinedRooms = CheckOnPredefinedRooms(walls);
      if (isPredefinedRooms)
      {
        // A fixed seed makes the LongWall tie-breaks repeat the same way for a predefined layout
        // on every call.
        random = new System.Random(100);
      }
      else
      {
        random = ran;
      }

      this.minWallLength = minWallsLength;
      roomCount = roomsCount;
      buildingWalls = CopyTexture(walls);
      if (!isPredefinedRooms)
      {
        // Both dimensions are scaled by ImageScale; Building's division undoes this for the
        // returned points.
        TextureScale.Point(buildingWalls, buildingWalls.width * ImageScale, walls.height * ImageScale);
        ConturFilter(buildingWalls);
      }

      rooms = new List<RoomG>();
      growableWalls = new List<RoomWall>();
      cornerSegments = new List<RoomWall>();
      segments = new List<RoomWall>();
      centerSegments = new List<RoomWall>();

      texture = new Texture2D(buildingWalls.width, buildingWalls.height);
      texture.filterMode = FilterMode.Point;
      texture.name = buildingWalls.name;
      scanTexture = new Texture2D(buildingWalls.width, buildingWalls.width);
      scanTexture.filterMode = FilterMode.Point;
      var isGenerated = false;
      long attempts;
      while (roomCount > 0)
      {
        attempts = 0;
        while (!isGenerated &&
               attempts < B.gameSettings.WorldGenerationSettings.ArcticBaseConfig.generationSettings
                 .generatedRoomsAttempts)
        {
          ResetTexture();
          if (isPredefinedRooms)
          {
            ReadRooms(buildingWalls);
            if (GenerateRooms())
            {
              BindWalls();
              // The outline is traced after growth has finished and before buildingWalls is
              // destroyed at the end of this method.
              var shape = GetBuildingsShape(buildingWalls);
              buildingShape = shape;
              isGenerated = IsBuildingValid(rooms, shape);
            }
          }
          else
          {
            if (RandomRooms(
                  B.gameSettings.WorldGenerationSettings.ArcticBaseConfig.generationSettings.generatedRoomsAttempts,
                  roomCount))
            {
              if (GenerateRooms())
              {
                BindWalls();
                var shape = GetBuildingsShape(buildingWalls);
                buildingShape = shape;
                isGenerated = IsBuildingValid(rooms, shape);
              }
            }
          }

          attempts++;
        }

        if (isGenerated)
        {
          break;
        }

        roomCount--;
        attempts = 0;
      }

      UnityEngine.Object.Destroy(buildingWalls);
    }

    /// <summary>
    /// Runs growth passes until two passes in a row leave every earlier corner position in place.
    /// Each pass redraws all rooms, then for each room in list order finds the free strips outside
    /// its walls, grows it, and redraws it, so later rooms in the same pass see the new walls. It
    /// returns false when no room pushed a full wall and no corner or center strip exists anywhere.
    /// </summary>
    private bool GenerateRooms()
    {
      var count = 0;
      var isDone = false;
      var oldGeneratedRoomsCorners = new List<GridVector>();
      var generatedRoomsCorners = new List<GridVector>();
      // count holds the number of consecutive stable passes; any change resets it to zero.
      while (count <= 1)
      {
        oldGeneratedRoomsCorners.Clear();

        foreach (var room in rooms)
        {
          foreach (var corner in room.corners)
          {
            var tempPoint = new GridVector(corner.x, corner.y);
            oldGeneratedRoomsCorners.Add(tempPoint);
          }
        }

        foreach (var room in rooms)
        {
          foreach (var wall in room.walls)
          {
            BresenhamLine(wall, room.color);
          }
        }

        texture.Apply();

        growableRooms = 0;
        growableCorners = 0;
        bigCorner = 0;
        bigCenter = 0;
        bigCornerRoom = null;
        bigCenterRoom = null;

        foreach (var room in rooms)
        {
          segments.Clear();
          growableWalls.Clear();
          cornerSegments.Clear();
          centerSegments.Clear();
          FindCandidates(room);
          if (cornerSegments.Count > 0)
          {
            var tempCornerWall = LongWall(cornerSegments);
            var tempCornerWallLen = tempCornerWall.length;
            // Rooms already flagged with canSpawn are skipped when choosing the corner candidate.
            if ((bigCorner < tempCornerWallLen) && (!room.canSpawn))
            {
              bigCornerRoom = room;
              bigCorner = tempCornerWallLen;
            }
          }

          if (centerSegments.Count > 0)
          {
            var tempCenterWall = LongWall(centerSegments);
            var tempCenterWallLen = tempCenterWall.length;
            if (bigCenter < tempCenterWallLen)
            {
              bigCenterRoom = room;
              bigCenter = tempCenterWallLen;
            }
          }

          GrowRoom(room);
          foreach (var wall in room.walls)
          {
            BresenhamLine(wall, room.color);
          }

          texture.Apply();
          scanTexture.Apply();
        }

        // If no room could push a whole wall this pass, the room with the longest corner strip is
        // allowed to add one. If there are no corner strips at all, center mode begins instead.
        // These flags act on the next pass, because GrowRoom has already run for this one.
        if (growableRooms == 0)
        {
          if (growableCorners > 0)
          {
            growCorners = true;
            if (bigCornerRoom != null)
              bigCornerRoom.canSpawn = true;
          }
          else
          {
            growCorners = false;
            growCenters = true;
            if (bigCenterRoom == null)
            {
              G.e($"Failed generation [bigCenterRoom == null]");
              return false;
            }

            bigCenterRoom.canSpawn = true;
          }
        }

        generatedRoomsCorners.Clear();
        foreach (var room in rooms)
        {
          foreach (var corner in room.corners)
          {
            var tempPoint = new GridVector(corner.x, corner.y);
            generatedRoomsCorners.Add(tempPoint);
          }
        }

        isDone = true;
        // A pass counts as stable when each corner position from before the pass is found again by
        // coordinates; corners added during the pass do not affect this.
        foreach (var c in oldGeneratedRoomsCorners)
        {
          var temp = generatedRoomsCorners.Find(x => (x.x == c.x && x.y == c.y));
          if (temp == null)
          {
            isDone = false;
            break;
          }
        }

        if (isDone)
        {
          count++;
        }
        else
        {
          count = 0; 
        }
      }

      return true;
    }

    /// <summary>
    /// Sorts every free strip outside every wall of the room. A strip that matches the whole wall,
    /// in either direction, goes to growableWalls. One that shares an endpoint goes to
    /// cornerSegments and is counted in growableCorners. The rest go to centerSegments. Example for
    /// wall (2,5)-(6,5): (2,5)-(3,5) is a corner strip and (4,5)-(4,5) is a center strip.
    /// </summary>
    private void FindCandidates(RoomG room)
    {
      foreach (var wall in room.walls)
      {
        segments.Clear();
        segments.AddRange(FindSegments(wall, Color.white, room.color));
        foreach (var segment in segments)
        {
          if ((segment.start == wall.start && segment.end == wall.end) ||
              (segment.start == wall.end && segment.end == wall.start))
            growableWalls.Add(segment);
          else if ((segment.start == wall.start) || (segment.end == wall.end) || (segment.start == wall.end) ||
                   (segment.end == wall.start))
          {
            cornerSegments.Add(segment);
            growableCorners++;
          }
          else
          {
            centerSegments.Add(segment);
          }
        }
      }
    }

    /// <summary>
    /// Priority: push a whole free wall; else, in corner mode, the flagged room adds its longest
    /// corner strip; else, in center mode, add a corner strip or else a center strip. Returns false
    /// only when none of these modes applies; GenerateRooms ignores the result.
    /// </summary>
    private bool GrowRoom(RoomG room)
    {
      if (growableWalls.Count > 0)
      {
        room.GrowWall(LongWall(growableWalls));
        growableRooms++;
      }
      else if (growCorners)
      {
        // Only the room that GenerateRooms flagged acts in corner mode, and clearing its flag
        // limits it to one added wall per flag.
        if (cornerSegments.Count > 0 && room.canSpawn == true)
        {
          var toGrow = LongWall(cornerSegments);
          room.AddWall(toGrow);
          room.GrowWall(toGrow);
          room.canSpawn = false;
        }
      }
      else if (growCenters)
      {
        // In center mode every room that has a strip acts, and corner strips are preferred over
        // center strips.
        if (cornerSegments.Count > 0)
        {
          var toAdd = LongWall(cornerSegments);
          room.AddWall(toAdd);
          room.GrowWall(toAdd);
        }
        else if (centerSegments.Count > 0)
        {
          var toAdd = LongWall(centerSegments);
          room.AddWall(toAdd);
          room.GrowWall(toAdd);
        }
      }
      else
      {
        return false;
      }

      return true;
    }

    /// <summary>
    /// Shifts the wall by outwards.minimized and scans the pixels along the shifted line. It splits
    /// them into runs of pixels that are free or already this room's colour, and shifts each run
    /// back onto the wall's own line. Example: wall (2,5)-(6,5) with outwards.minimized (0,1) scans
    /// row 6; if (4,6) is blocked, the result is (2,5)-(3,5) and (5,5)-(6,5).
    /// </summary>
    private List<RoomWall> FindSegments(RoomWall wall, Color freeColor, Color roomColor)
    {
      var wallToSpawn = wall + wall.outwards.minimized;

      var x0 = wallToSpawn.start.x;
      var y0 = wallToSpawn.start.y;
      var x1 = wallToSpawn.end.x;
      var y1 = wallToSpawn.end.y;

      var result = new List<RoomWall>();
      GridVector start = null;
      GridVector end = null;
      bool steep = System.Math.Abs(y1 - y0) > System.Math.Abs(x1 - x0);
      if (steep)
      {
        Swap(ref x0, ref y0);
        Swap(ref x1, ref y1);
      }

      if (x0 > x1)
      {
        Swap(ref x0, ref x1);
        Swap(ref y0, ref y1);
      }

      for (var x = x0; x <= x1; x++)
      {
        for (var y = y0; y <= y1; y++)
        {
          var tempX = steep ? y : x;
          var tempY = steep ? x : y;
          var pixel = texture.GetPixel(tempX, tempY);
          // The room's own colour counts as free, so its own wall pixels do not split a run.
          if (pixel != freeColor && pixel != roomColor)
          {
            if (end != null && start != null)
            {
              var tempWall = new RoomWall(start, end);
              tempWall -= wall.outwards.minimized;
              result.Add(tempWall);
              start = null;
              end = null;
            }

            scanTexture.SetPixel(tempX, tempY, Color.red);
          }
          else
          {
            if (start == null)
            {
              start = new GridVector(tempX, tempY);
            }

            end = new GridVector(tempX, tempY);
            scanTexture.SetPixel(tempX, tempY, predefinedRoomColor);
          }
        }
      }

      // Closes a run that reaches the end of the line, since no blocked pixel followed it.
      if (end != null && start != null)
      {
        var tempWall = new RoomWall(start, end);
        tempWall -= wall.outwards.minimized;
        result.Add(tempWall);
      }

      return result;
    }

    /// <summary>
    /// Returns true when every pixel in the box between the two corners is freeColor, roomColor or
    /// green. The steep swap and the x ordering normalise the corner order first.
    /// </summary>
    private bool CheckRect(int x0, int y0, int x1, int y1, Color freeColor, Color roomColor)
    {
      bool steep = System.Math.Abs(y1 - y0) > System.Math.Abs(x1 - x0);
      if (steep)
      {
        Swap(ref x0, ref y0);
        Swap(ref x1, ref y1);
      }

      if (x0 > x1)
      {
        Swap(ref x0, ref x1);
        Swap(ref y0, ref y1);
      }

      for (var x = x0; x <= x1; x++)
      {
        for (var y = y0; y <= y1; y++)
        {
          var tempX = steep ? y : x;
          var tempY = steep ? x : y;
          var pixel = texture.GetPixel(tempX, tempY);
          if (pixel != freeColor && pixel != roomColor && pixel != predefinedRoomColor)
          {
            return false;
          }
        }
      }

      return true;
    }

    private bool CheckRect(GridVector start, GridVector end, Color freeColor, Color roomColor)
    {
      return CheckRect(start.x, start.y, end.x, end.y, freeColor, roomColor);
    }

    private bool CheckRect(RoomWall wall, Color freeColor, Color roomColor)
    {
      return CheckRect(wall.start, wall.end, freeColor, roomColor);
    }

    private void Swap<T>(ref T lhs, ref T rhs)
    {
      T temp = lhs;
      lhs = rhs;
      rhs = temp;
    }

    /// <summary>
    /// Bresenham line drawn onto tex, or onto texture by default; it only calls SetPixel, so
    /// callers must Apply. Trace for (0,0)-(4,2): deltax=4, deltay=2, error starts at 2, and the
    /// plotted pixels are (0,0), (1,0), (2,1), (3,1), (4,2).
    /// </summary>
    private void BresenhamLine(int x0, int y0, int x1, int y1, Color color, Texture2D tex = null)
    {
      if (tex == null)
      {
        tex = texture;
      }

      bool steep = System.Math.Abs(y1 - y0) > System.Math.Abs(x1 - x0);
      if (steep)
      {
        Swap(ref x0, ref y0);
        Swap(ref x1, ref y1);
      }

      if (x0 > x1)
      {
        Swap(ref x0, ref x1);
        Swap(ref y0, ref y1);
      }

      int deltax = x1 - x0;
      int deltay = System.Math.Abs(y1 - y0);
      int error = deltax / 2;
      int ystep;

      int y = y0;
      // When y0 equals y1, ystep is -1, but deltay is 0, so error never drops below zero and y
      // never moves.
      if (y0 >= y1)
        ystep = -1;
      else
        ystep = 1;
      for (int x = x0; x <= x1; ++x)
      {
        tex.SetPixel(steep ? y : x, steep ? x : y, color);
        error = error - deltay;
        if (error < 0)
        {
          y = y + ystep;
          error = error + deltax;
        }
      }
    }

    private void BresenhamLine(GridVector start, GridVector end, Color color, Texture2D tex = null)
    {
      BresenhamLine(start.x, start.y, end.x, end.y, color, tex);
    }

    private void BresenhamLine(RoomWall wall, Color color, Texture2D tex = null)
    {
      BresenhamLine(wall.start, wall.end, color, tex);
    }

    /// <summary>
    /// Sorts the caller's list in place, collects every entry with the same length as the last
    /// element, and picks one of them at random. An empty list would index -1 and throw; every
    /// caller checks Count &gt; 0 first.
    /// </summary>
    private RoomWall LongWall(List<RoomWall> walls)
    {
      walls.Sort(RoomWall.CompareByLength);
      var longWalls = new List<RoomWall>();
      foreach (var item in walls)
      {
        if (item.length == walls[walls.Count - 1].length)
        {
          longWalls.Add(item);
        }
      }

      return longWalls[random.Next(longWalls.Count)];
    }

    /// <summary>
    /// Starts a fresh attempt: drops the rooms and growth modes and restores the canvas from
    /// buildingWalls, erasing the walls drawn by the previous attempt.
    /// </summary>
    private void ResetTexture()
    {
      rooms.Clear();
      growCorners = false;
      growCenters = false;
      texture.SetPixels(buildingWalls.GetPixels(0, 0, buildingWalls.width, buildingWalls.height));
      texture.Apply();
    }

    private void DrawRoom(RoomG room)
    {
      foreach (var wall in room.walls)
      {
        BresenhamLine(wall, room.color);
      }

      texture.Apply();
    }

    //UNUSED
    private bool FixedCountRandomRoom(int attemps, int roomsCount)
    {
      Vector2Int pos;
      var count = 0;
      for (var i = 0; i < texture.width; i++)
      {
        for (var j = 0; j < texture.height; j++)
        {
          if (texture.GetPixel(i, j) == Color.white)
            count++;
        }
      }

      // This raises the field, not a local, so the floor of 3 also applies later in IsRoomValid.
      if (minWallLength < 3)
      {
        minWallLength = 3;
      }

      // Each room needs minWallLength squared white pixels; for example, a length of 3 with 4
      // rooms needs at least 36.
      if (System.Math.Pow(minWallLength, 2) * (roomsCount) > count)
      {
        G.e($"Not enought building space");
        return false;
      }

      G.e("rooms count {0}", roomCount);
      G.e("pict {0}", texture.name);
      count = 0;
      while (attemps > 0)
      {
        pos.x = random.Next(0, texture.width);
        pos.y = random.Next(0, texture.height);
        // A non-white pick retries without spending an attempt; every white pick that does not
        // complete the count spends one.
        if (texture.GetPixel(pos.x, pos.y) != Color.white)
        {
          continue;
        }

        if (CheckRect(pos.x - 1, pos.y - 1, pos.x + 1, pos.y + 1, Color.white, Color.white))
        {
          var pr = new Color(UnityEngine.Random.value * .7f + .1f, UnityEngine.Random.value * .7f + .1f,
                             UnityEngine.Random.value * .7f + .1f);
          rooms.Add(new RoomG(pr,
                              new List<GridVector>()
                              {
                                new GridVector(pos.x - 1, pos.y - 1), new GridVector(pos.x - 1, pos.y + 1), new GridVector(pos.x + 1, pos.y + 1), new GridVector(pos.x + 1, pos.y -1),
                              })
          );
          DrawRoom(rooms[rooms.Count - 1]);
          count++;
        }

        if (count >= roomsCount)
        {
          G.e($"Room generation done");
          return true;
        }
        else
        {
          attemps--;
        }
      }

      G.e($"Room generation failed");
      return false;
    }

    /// <summary>
    /// Places exactly roomsCount seeds, each a box whose corners lie one pixel around a random
    /// white pixel. Each seed is drawn before the next pick, so its non-white walls stop later
    /// seeds from overlapping it. Non-white picks retry for free, a white pick whose 3×3 area is
    /// not all white or green costs one attempt, and the method fails once the attempts go below
    /// zero.
    /// </summary>
    private bool RandomRooms(int attemps, int roomsCount)
    {
      Vector2Int pos;
      for (var i = 0; i < roomsCount; i++)
      {
        pos.x = random.Next(0, texture.width);
        pos.y = random.Next(0, texture.height);
        if (texture.GetPixel(pos.x, pos.y) != Color.white)
        {
          i--;
          continue;
        }

        if (CheckRect(pos.x - 1, pos.y - 1, pos.x + 1, pos.y + 1, Color.white, Color.white))
        {
          // Each channel lands between 0.1 and 0.8, so a room colour never exactly equals the pure
          // white, black, green, red or blue used as markers.
          var pr = new Color(UnityEngine.Random.value * .7f + .1f, UnityEngine.Random.value * .7f + .1f,
                             UnityEngine.Random.value * .7f + .1f);
          rooms.Add(new RoomG(pr,
                              new List<GridVector>()
                              {
                                new GridVector(pos.x - 1, pos.y - 1), new GridVector(pos.x - 1, pos.y + 1), new GridVector(pos.x + 1, pos.y + 1), new GridVector(pos.x + 1, pos.y -1),
                              })
          );
          DrawRoom(rooms[rooms.Count - 1]);
        }
        else
        {
          i--;
          attemps--;
          if (attemps < 0)
          {
            G.e("Fail room count {0} for texture {1}", roomsCount, texture.name);
            return false;
          }
        }
      }

      return true;
    }

    /// <summary>
    /// Each pure-green pixel becomes a 1x1 seed room. The pixel is painted white first so that
    /// CheckRect, which only accepts white here, can pass over it. This changes the working
    /// texture, not the one passed in.
    /// </summary>
    private void ReadRooms(Texture2D walls)
    {
      for (int i = 0; i < walls.width; i++)
      {
        for (int j = 0; j < walls.height; j++)
        {
          var color = walls.GetPixel(i, j);
          if (color == predefinedRoomColor)
          {
            texture.SetPixel(i, j, Color.white);
            texture.Apply();
            // The check also covers the right and upper neighbours; if an earlier seed already
            // covers one of them, no room is added and this pixel simply stays white.
            if (CheckRect(i, j, i + 1, j + 1, Color.white, Color.white))
            {
              var pr = new Color(UnityEngine.Random.value * .7f + .1f, UnityEngine.Random.value * .7f + .1f,
                                 UnityEngine.Random.value * .7f + .1f);
              rooms.Add(new RoomG(pr,
                                  new List<GridVector>()
                                  {
                                    new GridVector(i, j), new GridVector(i, j + 1), new GridVector(i + 1, j + 1), new GridVector(i + 1, j),
                                  })
              );
              DrawRoom(rooms[rooms.Count - 1]);
            }
          }
        }
      }
    }

    /// <summary>
    /// Returns true at the first pure green pixel, which switches GenerateRoom to seeded, unscaled
    /// mode.
    /// </summary>
    private bool CheckOnPredefinedRooms(Texture2D textureBuilding)
    {
      for (int i = 0; i < textureBuilding.width; i++)
      {
        for (int j = 0; j < textureBuilding.height; j++)
        {
          var color = textureBuilding.GetPixel(i, j);
          if (color == predefinedRoomColor)
          {
            return true;
          }
        }
      }

      return false;
    }

    /// <summary>
    /// Fails if any wall is shorter than minWallLength.
    /// </summary>
    private bool IsRoomValid(RoomG room)
    {
      foreach (var wall in room.walls)
      {
        if (wall.length < minWallLength)
        {
          return false;
        }
      }

      return true;
    }

    /// <summary>
    /// Three rules: every room passes IsRoomValid; every outline vertex is a corner of some room;
    /// every room corner that is not on the outline is shared with another room. With an empty room
    /// list any outline vertex fails the second rule; with one room, any corner off the outline
    /// fails the third.
    /// </summary>
    private bool IsBuildingValid(List<RoomG> generatedRooms, List<Vector2Int> buildingShape)
    {
      foreach (var room in generatedRooms)
      {
        if (!IsRoomValid(room))
        {
          return false;
        }
      }

      foreach (var bc in buildingShape)
      {
        // count grows while rooms lack bc and stops at the first room that has it, so count equal
        // to the number of rooms means no room has this vertex.
        int count = 0;

        foreach (var room in generatedRooms)
        {
          var temp = room.corners.Find(x => (x.x == bc.x && x.y == bc.y));
          if (temp == null)
          {
            count++;
            continue;
          }

          break;
        }

        if (count == generatedRooms.Count)
        {
          return false;
        }
      }

      var countB = 0;
      GridVector temp2;
      for (var i = 0; i < generatedRooms.Count; i++)
      {
        for (var j = 0; j < generatedRooms[i].corners.Count; j++)
        {
          countB = 0;
          // List.Find returns default(Vector2Int), (0,0), when nothing matches, so a hit is
          // detected with FindIndex instead.
          var buildIndex = buildingShape.FindIndex(x => (x.x == generatedRooms[i].corners[j].x &&
                                                         x.y == generatedRooms[i].corners[j].y));
          if (buildIndex >= 0)
            continue;
          // Example: with three rooms, if a corner of room 0 at (5,5) is absent from rooms 1 and
          // 2, countB reaches 2, which equals the room count minus one, so the building is
          // rejected.
          for (var k = 0; k < generatedRooms.Count; k++)
          {
            if (k != i)
            {
              temp2 = generatedRooms[k].corners.Find(x => (x.x == generatedRooms[i].corners[j].x &&
                                                           x.y == generatedRooms[i].corners[j].y));
              if (temp2 == null)
              {
                countB++;
              }
              else
              {
                break;
              }
            }
          }

          if (countB == (generatedRooms.Count - 1))
          {
            return false;
          }
        }
      }

      return true;
    }
  }
}
