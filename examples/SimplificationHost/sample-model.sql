-- Sample model for the host example; load it into a database made from stubs/schema.sql.
-- A trunk N1 -> N2 -> N3 -> N4 -> N5 -> OUT, a thin side pipe S1 -> N3, a short dead end DE -> N4,
-- a short dead end from a basin BAS -> N5, an unlinked node U1 and an unlinked pipe I1 -> I2.
INSERT INTO msm_Node (MUID, TypeNo, InvertLevel, Geometry) VALUES
  ('N1', 1, 10.0, 'POINT (0 0)'),
  ('N2', 1, 9.8, 'POINT (100 0)'),
  ('N3', 1, 9.6, 'POINT (200 0)'),
  ('N4', 1, 9.4, 'POINT (300 0)'),
  ('N5', 1, 9.2, 'POINT (400 0)'),
  ('OUT', 3, 9.0, 'POINT (500 0)'),
  ('S1', 1, 10.5, 'POINT (200 100)'),
  ('DE', 1, 9.6, 'POINT (300 -10)'),
  ('BAS', 2, 9.4, 'POINT (400 -10)'),
  ('U1', 1, 12.0, 'POINT (600 300)'),
  ('I1', 1, 11.0, 'POINT (600 0)'),
  ('I2', 1, 10.8, 'POINT (700 0)');

INSERT INTO msm_Link (MUID, FromNodeID, ToNodeID, TypeNo, Length, Diameter, UpLevel, DwLevel, Manning, MaterialID, Geometry) VALUES
  ('L1', 'N1', 'N2', 1, 100, 0.5, 10.0, 9.8, 75, 'Concrete', 'LINESTRING (0 0, 100 0)'),
  ('L2', 'N2', 'N3', 1, 100, 0.5, 9.8, 9.6, 75, 'Concrete', 'LINESTRING (100 0, 200 0)'),
  ('L3', 'N3', 'N4', 1, 100, 0.5, 9.6, 9.4, 75, 'Concrete', 'LINESTRING (200 0, 300 0)'),
  ('L4', 'N4', 'N5', 1, 100, 0.8, 9.4, 9.2, 75, 'Concrete', 'LINESTRING (300 0, 400 0)'),
  ('L5', 'N5', 'OUT', 1, 100, 0.5, 9.2, 9.0, 75, 'Concrete', 'LINESTRING (400 0, 500 0)'),
  ('B1', 'S1', 'N3', 1, 100, 0.15, 10.5, 9.6, 75, 'Concrete', 'LINESTRING (200 100, 200 0)'),
  ('D1', 'DE', 'N4', 1, 10, 0.3, 9.6, 9.4, 75, 'Concrete', 'LINESTRING (300 -10, 300 0)'),
  ('D2', 'BAS', 'N5', 1, 10, 0.3, 9.4, 9.2, 75, 'Concrete', 'LINESTRING (400 -10, 400 0)'),
  ('I1', 'I1', 'I2', 1, 100, 0.3, 11.0, 10.8, 75, 'Concrete', 'LINESTRING (600 0, 700 0)');

INSERT INTO msm_Weir (MUID, FromNodeID, ToNodeID, Geometry) VALUES
  ('W1', 'N5', 'OUT', 'LINESTRING (400 0, 500 0)');

INSERT INTO msm_CatchCon (MUID, NodeID, LinkID) VALUES ('C1', 'N2', NULL), ('C2', 'DE', NULL), ('C3', 'N5', NULL), ('C4', NULL, 'B1');

INSERT INTO msm_LoadPoint (MUID, NodeId) VALUES ('P1', 'S1');

INSERT INTO ms_Material (MUID, Manning) VALUES ('Concrete', 75);
