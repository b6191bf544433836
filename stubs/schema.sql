-- Schema of the model database behind the stand-in data layer (stubs/DataModule).
-- Geometry holds WKT text: POINT for nodes, LINESTRING for links.
CREATE TABLE msm_Node (
  MUID TEXT PRIMARY KEY,
  TypeNo INTEGER,
  InvertLevel REAL,
  Geometry TEXT
);

CREATE TABLE msm_Link (
  MUID TEXT PRIMARY KEY,
  FromNodeID TEXT,
  ToNodeID TEXT,
  TypeNo INTEGER,
  FricNo INTEGER,
  FricTypeNo INTEGER,
  Length REAL,
  Diameter REAL,
  Height REAL,
  Width REAL,
  CrsID TEXT,
  UpLevel REAL,
  DwLevel REAL,
  Manning REAL,
  Rough REAL,
  HWCoef REAL,
  ManBott REAL,
  ManTop REAL,
  ManExp REAL,
  MaterialID TEXT,
  Geometry TEXT
);

CREATE TABLE msm_Pump (MUID TEXT PRIMARY KEY, FromNodeID TEXT, ToNodeID TEXT, Geometry TEXT);
CREATE TABLE msm_Weir (MUID TEXT PRIMARY KEY, FromNodeID TEXT, ToNodeID TEXT, Geometry TEXT);
CREATE TABLE msm_Orifice (MUID TEXT PRIMARY KEY, FromNodeID TEXT, ToNodeID TEXT, Geometry TEXT);
CREATE TABLE msm_Valve (MUID TEXT PRIMARY KEY, FromNodeID TEXT, ToNodeID TEXT, Geometry TEXT);

CREATE TABLE msm_CatchCon (MUID TEXT PRIMARY KEY, NodeID TEXT, LinkID TEXT);
CREATE TABLE msm_LoadPoint (MUID TEXT PRIMARY KEY, NodeId TEXT, LinkId TEXT);

CREATE TABLE ms_Material (MUID TEXT PRIMARY KEY, Manning REAL);
