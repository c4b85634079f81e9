-- Example data for the example host, run after the host's and the plug-in's schemas: a polygon
-- class with an arc and a hole, a line class, a point class with points at some vertices, a
-- configuration for each, and job 2 with a perimeter around parcel 1 and road 11.
INSERT INTO TB_FEATURE_CLASS (ID, NAME, TYPE, DIMENSIONS, SDO_TOLERANCE, IS_JOB_ENABLED, JOB_BUFFER) VALUES
  (1, 'PARCEL', 'Polygon', 2, 0.01, 1, 0),
  (2, 'ROAD_AXIS', 'Line', 3, 0.01, 1, 0.5),
  (3, 'SURVEY_POINT', 'Node', 2, 0.01, 0, 0);
CREATE TABLE PARCEL (FID INTEGER PRIMARY KEY, GEOM TEXT);
CREATE TABLE ROAD_AXIS (FID INTEGER PRIMARY KEY, GEOM TEXT);
CREATE TABLE SURVEY_POINT (FID INTEGER PRIMARY KEY, GEOM TEXT);
-- Parcel 1: a straight edge, an arc from (10 0) through (15 5) to (10 10), and a hole.
INSERT INTO PARCEL (FID, GEOM) VALUES (1, '0 0,10 0 0 1,15 5 0 2,10 10,0 10,0 0;3 3,3 6,6 6,6 3,3 3'),
  (2, '30 0,40 0,40 10,30 10,30 0');
INSERT INTO ROAD_AXIS (FID, GEOM) VALUES (11, '0 -5 1,10 -5 2 1,15 -10 2 2,20 -5 3'), (12, '30 -5,40 -5');
INSERT INTO SURVEY_POINT (FID, GEOM) VALUES (21, '0 0'), (22, '10 0'), (23, '10 10'), (24, '3 3'), (25, '20 -5'), (26, '30 0');
INSERT INTO TB_SURFACE_CONFIG (ID, NAME, F_CLASS_ID) VALUES (1, 'Parcels', 1), (2, 'Road axes', 2);
INSERT INTO TB_SURFACE_POINT (SURFACE_CONFIG_ID, POINT_F_CLASS_ID, PRIORITY) VALUES (1, 3, 1), (2, 3, 1);
INSERT INTO TB_JOB (ID, NAME) VALUES (2, 'Survey 2026');
INSERT INTO TB_JOB_TOPIC (ID, JOB_ID) VALUES (1, 2);
INSERT INTO TB_JOB_TOPIC_STATE (JOB_TOPIC_ID, JOB_STATE_ID) VALUES (1, 2);
INSERT INTO TB_JOB_PERIMETER (ID, JOB_ID, GEOM) VALUES (1, 2, '-1 -11,21 -11,21 11,-1 11,-1 -11');
