// Data type codes: 0 BOOLEAN, 1 INT32, 2 INT64, 3 FLOAT, 4 DOUBLE, 5 TEXT.
// Status codes: 200 done; 400 bad value or type; 404 no such path; 409 path exists.

struct TSStatus {
  1: required i32 code
  2: optional string message
}

struct TSCreateMultiTimeseriesReq {
  1: required i64 sessionId
  2: required list<string> paths
  3: required list<i32> dataTypes
}

// values: for each measurement in order, one type byte, then the value.
struct TSInsertRecordReq {
  1: required i64 sessionId
  2: required string deviceId
  3: required list<string> measurements
  4: required binary values
  5: required i64 timestamp
}

struct TSInsertStringRecordReq {
  1: required i64 sessionId
  2: required string deviceId
  3: required list<string> measurements
  4: required list<string> values
  5: required i64 timestamp
}

// values: column after column, one value per timestamp, no type bytes.
struct TSInsertTabletReq {
  1: required i64 sessionId
  2: required string deviceId
  3: required list<string> measurements
  4: required list<i32> types
  5: required list<i64> timestamps
  6: required binary values
}

struct TSInsertTabletsReq {
  1: required i64 sessionId
  2: required list<TSInsertTabletReq> tablets
}

struct TSInsertRecordsReq {
  1: required i64 sessionId
  2: required list<TSInsertRecordReq> records
}

// Record i is measurementsList[i], valuesList[i] (encoded as in TSInsertRecordReq), timestamps[i].
struct TSInsertRecordsOfOneDeviceReq {
  1: required i64 sessionId
  2: required string deviceId
  3: required list<list<string>> measurementsList
  4: required list<binary> valuesList
  5: required list<i64> timestamps
}

struct TSInsertStringRecordsReq {
  1: required i64 sessionId
  2: required list<TSInsertStringRecordReq> records
}

service TSIService {
  TSStatus createMultiTimeseries(1: TSCreateMultiTimeseriesReq req)
  TSStatus deleteTimeseries(1: i64 sessionId, 2: list<string> path)
  TSStatus deleteStorageGroups(1: i64 sessionId, 2: list<string> storageGroup)
  TSStatus insertRecord(1: TSInsertRecordReq req)
  TSStatus insertStringRecord(1: TSInsertStringRecordReq req)
  TSStatus insertTablet(1: TSInsertTabletReq req)
  TSStatus insertTablets(1: TSInsertTabletsReq req)
  TSStatus insertRecords(1: TSInsertRecordsReq req)
  TSStatus insertRecordsOfOneDevice(1: TSInsertRecordsOfOneDeviceReq req)
  TSStatus insertStringRecords(1: TSInsertStringRecordsReq req)
  TSStatus testInsertTablet(1: TSInsertTabletReq req)
  TSStatus testInsertTablets(1: TSInsertTabletsReq req)
  TSStatus testInsertRecord(1: TSInsertRecordReq req)
  TSStatus testInsertStringRecord(1: TSInsertStringRecordReq req)
  TSStatus testInsertRecords(1: TSInsertRecordsReq req)
}
