/*
 * Keeps timeseries in memory and applies the service's create, delete and insert calls to them.
 * Each insert turns its request into typed points through one of three converters, and Write
 * checks and stores those points. The test* calls run the same Write with apply off, so they give
 * the same status and leave the store unchanged. Every method runs synchronously under a lock on
 * _store and returns a task that has already completed. A rejected step returns 400, 404 or 409
 * with a message that names the path, and the work done earlier in that call is kept.
 */
using System;
using System.Buffers.Binary;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

/// <summary>
/// Serves TSIService from an in-memory store: timeseries by full path, each with its data type
/// and its points by timestamp. Every call holds the store's lock from start to end.
/// </summary>
public class TSIServiceHandler : TSIService.IAsync
{
  /// <summary>
  /// The order fixes the wire codes: BOOLEAN is 0 and TEXT is 5, so a create with code 1 makes an
  /// INT32 series and code 6 is rejected.
  /// </summary>
  private enum DataType { BOOLEAN, INT32, INT64, FLOAT, DOUBLE, TEXT }

  private sealed class Series
  {
    /// <summary>
    /// Set when the series is made; every later write to it must carry this same type.
    /// </summary>
    public DataType Type;
    /// <summary>
    /// Keyed by timestamp, so points stay in time order and a second write at the same timestamp
    /// replaces the first.
    /// </summary>
    public readonly SortedDictionary<long, object> Points = new();
  }

  /// <summary>A value to write; Value is null where a string did not convert to Type.</summary>
  private readonly record struct Point(string Path, DataType Type, long Time, object Value);

  /// <summary>
  /// Maps each full path, device id plus "." plus measurement, to its series. It is also the object
  /// every call locks on.
  /// </summary>
  private readonly Dictionary<string, Series> _store = new();

  /// <summary>
  /// All work is synchronous, so each result is wrapped in a task that has already completed.
  /// </summary>
  private static Task<TSStatus> Status(int code, string message = null)
    => Task.FromResult(new TSStatus { Code = code, Message = message });

  public Task<TSStatus> createMultiTimeseriesAsync(TSCreateMultiTimeseriesReq req, CancellationToken cancellationToken = default)
  {
    lock (_store)
    {
      // Paths[i] pairs with DataTypes[i]. The loop stops at the first failing path, and the paths
      // before it stay created. A path listed twice in one request fails on its second appearance
      // with 409.
      for (var i = 0; i < req.Paths.Count; i++)
      {
        var path = req.Paths[i];
        if (_store.ContainsKey(path))
          return Status(409, $"{path} already exists");
        // Checks the code against the enum's defined values, 0 through 5, before it becomes a
        // series type.
        if (!Enum.IsDefined((DataType)req.DataTypes[i]))
          return Status(400, $"{path}: {req.DataTypes[i]} is not a data type code");
        _store[path] = new Series { Type = (DataType)req.DataTypes[i] };
      }
    }
    return Status(200);
  }

  public Task<TSStatus> deleteTimeseriesAsync(long sessionId, List<string> path, CancellationToken cancellationToken = default)
  {
    lock (_store)
    {
      // Removal goes in list order; the first path not found ends the call with 404, and the paths
      // before it stay removed.
      foreach (var p in path)
        if (!_store.Remove(p))
          return Status(404, $"{p} does not exist");
    }
    return Status(200);
  }

  public Task<TSStatus> deleteStorageGroupsAsync(long sessionId, List<string> storageGroup, CancellationToken cancellationToken = default)
  {
    lock (_store)
    {
      foreach (var group in storageGroup)
      {
        // The trailing dot keeps root.sg1 from matching root.sg10.d.a, and only series under the
        // group match, not a series named exactly as the group. ToList takes a snapshot first,
        // because removing keys while enumerating the dictionary's Keys would throw.
        var paths = _store.Keys.Where(path => path.StartsWith(group + ".", StringComparison.Ordinal)).ToList();
        // A group with nothing under it gives 404, and the groups listed before it stay removed.
        if (paths.Count == 0)
          return Status(404, $"{group} holds no timeseries");
        paths.ForEach(path => _store.Remove(path));
      }
    }
    return Status(200);
  }

  public Task<TSStatus> insertRecordAsync(TSInsertRecordReq req, CancellationToken cancellationToken = default)
    => Write([req], RecordPoints, true);

  public Task<TSStatus> insertStringRecordAsync(TSInsertStringRecordReq req, CancellationToken cancellationToken = default)
    => Write([req], StringRecordPoints, true);

  public Task<TSStatus> insertTabletAsync(TSInsertTabletReq req, CancellationToken cancellationToken = default)
    => Write([req], TabletPoints, true);

  public Task<TSStatus> insertTabletsAsync(TSInsertTabletsReq req, CancellationToken cancellationToken = default)
    => Write(req.Tablets, TabletPoints, true);

  public Task<TSStatus> insertRecordsAsync(TSInsertRecordsReq req, CancellationToken cancellationToken = default)
    => Write(req.Records, RecordPoints, true);

  /// <summary>
  /// Builds one record request for each timestamp, from the i-th measurement list and the i-th
  /// value buffer. The Select is lazy, so these requests are built inside Write's lock as Write
  /// enumerates them.
  /// </summary>
  public Task<TSStatus> insertRecordsOfOneDeviceAsync(TSInsertRecordsOfOneDeviceReq req, CancellationToken cancellationToken = default)
    => Write(req.Timestamps.Select((timestamp, i) => new TSInsertRecordReq
    {
      DeviceId = req.DeviceId,
      Measurements = req.MeasurementsList[i],
      Values = req.ValuesList[i],
      Timestamp = timestamp,
    }), RecordPoints, true);

  public Task<TSStatus> insertStringRecordsAsync(TSInsertStringRecordsReq req, CancellationToken cancellationToken = default)
    => Write(req.Records, StringRecordPoints, true);

  public Task<TSStatus> testInsertTabletAsync(TSInsertTabletReq req, CancellationToken cancellationToken = default)
    => Write([req], TabletPoints, false);

  public Task<TSStatus> testInsertTabletsAsync(TSInsertTabletsReq req, CancellationToken cancellationToken = default)
    => Write(req.Tablets, TabletPoints, false);

  public Task<TSStatus> testInsertRecordAsync(TSInsertRecordReq req, CancellationToken cancellationToken = default)
    => Write([req], RecordPoints, false);

  public Task<TSStatus> testInsertStringRecordAsync(TSInsertStringRecordReq req, CancellationToken cancellationToken = default)
    => Write([req], StringRecordPoints, false);

  public Task<TSStatus> testInsertRecordsAsync(TSInsertRecordsReq req, CancellationToken cancellationToken = default)
    => Write(req.Records, RecordPoints, false);

  /// <summary>
  /// The one write path of every insert and its test twin. Items go in order; each item's points
  /// are all checked before any of them is written, and the first item that fails ends the call
  /// with its status. With apply false nothing is written, but the series that earlier points would
  /// create still count for the later ones, so the status is the one the insert would answer.
  /// </summary>
  private Task<TSStatus> Write<T>(IEnumerable<T> items, Func<T, Func<string, DataType?>, List<Point>> toPoints, bool apply)
  {
    lock (_store)
    {
      // Types that points earlier in this call would give to new series. A test call sees the
      // series an earlier item would create through it. It also catches one item that names the
      // same new path with two types.
      var created = new Dictionary<string, DataType>();
      // The store is checked before created; StringRecordPoints also calls this to pick each
      // string's type.
      DataType? TypeOf(string path)
        => _store.TryGetValue(path, out var series) ? series.Type : created.TryGetValue(path, out var type) ? type : null;
      foreach (var item in items)
      {
        // The binary converters throw on a short buffer or an unknown code. When apply is true,
        // the items before the throwing one stay stored.
        var points = toPoints(item, TypeOf);
        foreach (var point in points)
        {
          if (point.Value == null)
            return Status(400, $"{point.Path}: the value does not convert to {point.Type}");
          var type = TypeOf(point.Path);
          if (type != null && type != point.Type)
            return Status(400, $"{point.Path} holds {type}, not {point.Type}");
          // TryAdd keeps the first type seen for a path; a later point with another type has
          // already been rejected by the check above.
          created.TryAdd(point.Path, point.Type);
        }
        if (!apply)
          continue;
        foreach (var point in points)
        {
          // A point for a new path creates its series with the point's type; the checks above make
          // sure an existing series already has that type.
          if (!_store.TryGetValue(point.Path, out var series))
            _store[point.Path] = series = new Series { Type = point.Type };
          series.Points[point.Time] = point.Value;
        }
      }
    }
    return Status(200);
  }

  /// <summary>
  /// Values holds, for each measurement in order, one type-code byte and then the value. For
  /// example, measurements a and b with the bytes 1, a four-byte 1, 5, a four-byte length 1 and one
  /// UTF-8 byte give root.d.a INT32 1 and root.d.b TEXT "x".
  /// </summary>
  private static List<Point> RecordPoints(TSInsertRecordReq req, Func<string, DataType?> typeOf)
  {
    var points = new List<Point>();
    var position = 0;
    foreach (var measurement in req.Measurements)
    {
      // position++ consumes the type byte before ReadValue reads the value after it; a code
      // outside the enum makes ReadValue throw.
      var type = (DataType)req.Values[position++];
      points.Add(new Point(req.DeviceId + "." + measurement, type, req.Timestamp, ReadValue(req.Values, ref position, type)));
    }
    return points;
  }

  /// <summary>
  /// Values carries no type codes: Types[j] gives each measurement's type. The values run
  /// measurement by measurement, every timestamp of one before the next. With measurements a and b,
  /// types 1 and 5, timestamps 1 and 2, and values 1, 2, "x", "y", a gets 1 and 2 and b gets "x"
  /// and "y".
  /// </summary>
  private static List<Point> TabletPoints(TSInsertTabletReq req, Func<string, DataType?> typeOf)
  {
    var points = new List<Point>();
    var position = 0;
    for (var j = 0; j < req.Measurements.Count; j++)
    {
      var type = (DataType)req.Types[j];
      foreach (var timestamp in req.Timestamps)
        points.Add(new Point(req.DeviceId + "." + req.Measurements[j], type, timestamp, ReadValue(req.Values, ref position, type)));
    }
    return points;
  }

  /// <summary>
  /// Converts each string to its series' type, TEXT for a series that does not exist yet.
  /// </summary>
  private static List<Point> StringRecordPoints(TSInsertStringRecordReq req, Func<string, DataType?> typeOf)
    => req.Measurements.Select((measurement, i) =>
    {
      var path = req.DeviceId + "." + measurement;
      // All types in one record are looked up before Write checks any of its points, so two
      // strings for the same new path both become TEXT.
      var type = typeOf(path) ?? DataType.TEXT;
      return new Point(path, type, req.Timestamp, Convert(req.Values[i], type));
    }).ToList();

  private static object Convert(string value, DataType type)
  {
    var invariant = CultureInfo.InvariantCulture;
    switch (type)
    {
      // Only the exact lowercase words convert; "True" or "1" gives null and so a 400.
      case DataType.BOOLEAN: return value == "true" ? true : value == "false" ? false : null;
      // The invariant culture keeps parsing the same whatever the server's culture is;
      // out-of-range or fractional text fails TryParse and gives null.
      case DataType.INT32: return int.TryParse(value, NumberStyles.Integer, invariant, out var i) ? i : null;
      case DataType.INT64: return long.TryParse(value, NumberStyles.Integer, invariant, out var l) ? l : null;
      // NumberStyles.Float accepts a sign, a decimal point and an exponent but no thousands
      // separators.
      case DataType.FLOAT: return float.TryParse(value, NumberStyles.Float, invariant, out var f) ? f : null;
      case DataType.DOUBLE: return double.TryParse(value, NumberStyles.Float, invariant, out var d) ? d : null;
      // TEXT keeps the string exactly as sent.
      default: return value;
    }
  }

  /// <summary>
  /// Reads one big-endian value of the type at position and moves position past it. A buffer that
  /// ends early or an unknown type code throws.
  /// </summary>
  private static object ReadValue(byte[] buffer, ref int position, DataType type)
  {
    // For TEXT the size comes from a four-byte big-endian length at position, so the value takes 4
    // plus that many bytes.
    var span = buffer.AsSpan(position);
    var size = type switch
    {
      DataType.BOOLEAN => 1,
      DataType.INT32 or DataType.FLOAT => 4,
      DataType.INT64 or DataType.DOUBLE => 8,
      DataType.TEXT => 4 + BinaryPrimitives.ReadInt32BigEndian(span),
      _ => throw new InvalidDataException($"unknown data type code {(int)type}"),
    };
    // position moves past the value before it is decoded; if decoding throws, the exception ends
    // the call anyway.
    position += size;
    return type switch
    {
      DataType.BOOLEAN => span[0] != 0,
      DataType.INT32 => BinaryPrimitives.ReadInt32BigEndian(span),
      DataType.INT64 => BinaryPrimitives.ReadInt64BigEndian(span),
      DataType.FLOAT => BinaryPrimitives.ReadSingleBigEndian(span),
      DataType.DOUBLE => BinaryPrimitives.ReadDoubleBigEndian(span),
      _ => Encoding.UTF8.GetString(span.Slice(4, size - 4)),
    };
  }
}
